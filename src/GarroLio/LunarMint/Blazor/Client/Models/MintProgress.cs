namespace GarroLio.LunarMint.Blazor.Client.Models
{
    /// <summary>
    /// What the progress panel shows for the current mint state.
    /// </summary>
    public class MintProgress
    {
        public Severity Severity { get; set; }

        public string DisplayText { get; set; }

        /// <summary>
        /// The hub's detail for the current state (a message, a count or a token id).
        /// </summary>
        public string AdditionalDetails { get; set; }
    }
}
