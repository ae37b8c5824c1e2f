namespace SharedClasses
{
    /// <summary>
    /// The button a MessageBox was closed with; Cancel also when the dialog could not be shown.
    /// </summary>
    public enum MessageBoxResult
    {
        OK,
        Cancel,
        Yes,
        No
    }
}
