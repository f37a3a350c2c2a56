namespace AppearanceElementsApp.UI.User_Controls.ImageUserInteraction
{
    /// <summary>
    /// The shape of the point
    /// </summary>
    public enum PointShape
    {
        /// <summary>
        /// Default
        /// </summary>
        Ellipse,

        /// <summary>
        /// Square shape
        /// </summary>
        Square,

        /// <summary>
        /// Corner shape
        /// </summary>
        Corner,

        /// <summary>
        /// Cross shape
        /// </summary>
        Cross
    }
}
