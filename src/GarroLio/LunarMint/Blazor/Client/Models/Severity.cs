/*
 * Levels of a progress message, held by MintProgress.Severity.
 */
namespace GarroLio.LunarMint.Blazor.Client.Models
{
    public enum Severity
    {
        None,
        Info,
        Progress,
        Warning,
        Error
    }
}
