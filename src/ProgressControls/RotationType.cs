namespace ProgressControls
{
    /// <summary>
    /// Direction of the ProgressIndicator's animation; OnPaint multiplies by the value.
    /// </summary>
    public enum RotationType
    {
        Clockwise = 1,
        CounterClockwise = -1
    }
}
