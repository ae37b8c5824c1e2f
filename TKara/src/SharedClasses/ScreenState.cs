namespace SharedClasses
{
    /// <summary>
    /// Where a screen is in its life: sliding in, shown, sliding out, or fully covered.
    /// </summary>
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden
    }
}
