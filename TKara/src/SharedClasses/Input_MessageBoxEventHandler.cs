namespace SharedClasses
{
    /// <summary>
    /// Called when an Input_MessageBox closes, with the entered text or the cancel.
    /// </summary>
    public delegate void Input_MessageBoxEventHandler(object sender, Input_MessageBoxEventArgs e);
}
