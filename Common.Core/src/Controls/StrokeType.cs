namespace Common.Core.Controls
{
    /// <summary>
    /// How a Separator line is drawn.
    /// </summary>
    public enum StrokeType
    {
        Solid,
        SingleLine
    }
}
