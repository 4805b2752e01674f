namespace WorldBuilder.UI
{
    /// <summary>
    /// Compile-time constants are copied into callers, so changing a value here requires rebuilding
    /// every assembly that references it.
    /// </summary>
    public static class UIWindowElementNames
    {
        /// <summary> The header usually showing the icon, title and current division in the React UI. </summary>
        public const string HEADER = "header";
        /// <summary> The title of the window. </summary>
        public const string TITLE = "title";
        /// <summary> The container that holds all the content of the window. </summary>
        public const string CONTENT = "content";
        /// <summary> The footer that holds the buttons of the window for confirmations etc. </summary>
        public const string FOOTER = "footer";
    }
}
