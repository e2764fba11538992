namespace Framework
{
    /// <summary>
    /// How CLayoutBuilder lays out the main window.
    /// </summary>
    public enum LayoutTheme
    {
        StandardWithMenuTool,

        ExpandWorkspace,

        DockedWindow
    }
}
