using GarroLio.LunarMint.Blazor.Client.ViewModels;
using Microsoft.AspNetCore.Components;

namespace GarroLio.LunarMint.Blazor.Client.Shared.Layout
{

    public partial class Footer : ComponentBase
    {

    }
}
