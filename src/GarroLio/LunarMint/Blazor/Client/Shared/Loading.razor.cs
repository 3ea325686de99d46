using Microsoft.AspNetCore.Components;

namespace GarroLio.LunarMint.Blazor.Client.Shared
{
    public partial class Loading : ComponentBase
    {

    }
}
