namespace midavan.Class
{
    /// <summary>
    /// Painting tool mode
    /// </summary>
    public enum PaintMode
    {
        /// <summary>
        /// Brush
        /// </summary>
        Brush,
        /// <summary>
        /// Magic brush
        /// </summary>
        MagicBrush,
        /// <summary>
        /// Fill
        /// </summary>
        Fill,
        /// <summary>
        /// RFill
        /// </summary>
        RFill,
        /// <summary>
        /// Dropper
        /// </summary>
        Dropper,
        /// <summary>
        /// Wash
        /// </summary>
        Wash,
    }
}
