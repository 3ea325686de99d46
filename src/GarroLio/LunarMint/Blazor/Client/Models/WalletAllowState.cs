/*
 * The allowlist standing kept in WalletStatus.AllowState.
 */
namespace GarroLio.LunarMint.Blazor.Client.Models
{
    public enum WalletAllowState
    {
        Unknown,
        Allowed,
        NotAllowed
    }
}
