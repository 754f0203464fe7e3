namespace midavan.Control
{
    /// <summary>
    /// Style of adaptive control
    /// </summary>
    public enum AdaptStyleEnum
    {
        /// <summary>
        /// Normal style - surface with border
        /// </summary>
        Normal,
        /// <summary>
        /// Borderless
        /// </summary>
        Borderless, // no border
        /// <summary>
        /// Plain color and efect as background
        /// </summary>
        PlainColor, // normal with different background
        /// <summary>
        /// Border changes on mouse enter
        /// </summary>
        HoverChange, // normal with different border on hover
        /// <summary>
        /// Radial color and efect as background
        /// </summary>
        RadialColor
    }
    /// <summary>
    /// Selector for a char in a HSL code
    /// </summary>
    public enum HSLPart { H, S, L }
}
