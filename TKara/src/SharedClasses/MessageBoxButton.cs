namespace SharedClasses
{
    /// <summary>
    /// The set of buttons MessageBox.Show offers.
    /// </summary>
    public enum MessageBoxButton
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel
    }
}
