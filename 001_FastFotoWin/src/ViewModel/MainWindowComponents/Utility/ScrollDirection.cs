namespace FastFotoWin.ViewModel.MainWindowComponents.Utility
{
    /// <summary>
    /// Which way a rubber-band selection scrolls its list.
    /// </summary>
    public enum ScrollDirection
    {
        None,
        Top,
        Bottom
    }
}
