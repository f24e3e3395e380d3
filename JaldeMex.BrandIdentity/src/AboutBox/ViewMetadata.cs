namespace JaldeMex.BrandIdentity.AboutBox
{
    /// <summary>
    /// Describes an extended view or command of the about box; the about view shows the title on
    /// the button that opens the view or runs the command.
    /// </summary>
    public class ViewMetadata
    {
        /// <summary>
        /// Gets or sets the title shown on the button.
        /// </summary>
        public string Title { get; set; }
    }
}
