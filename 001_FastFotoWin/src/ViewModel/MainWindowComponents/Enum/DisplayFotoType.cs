namespace FastFotoWin.ViewModel.MainWindowComponents.Enum
{
    /// <summary>
    /// The kinds of photo the main window's filter shows; the names are the view-type buttons'
    /// command parameters.
    /// </summary>
    public enum DisplayFotoType
    {
        All,
        Original,
        Enchanced,
        Backside
    }

    /// <summary>
    /// The sort box's entries, in their order in the box (localized as "sort_type_&lt;name&gt;").
    /// </summary>
    public enum SortFotoType
    {
        Date,
        Name
    }
}
