namespace WorldBuilder.UI
{
    /// <summary>
    /// Selection entries of which at most one is selected.
    /// </summary>
    public interface IUISelectionGroup
    {
        IUISelectionEntry SelectedEntry { get; }
        bool IsSelectionRequired { get; }
        void AddEntry(IUISelectionEntry entry);
        void RemoveEntry(IUISelectionEntry entry);
        /// <summary>
        /// Selecting one entry unselects the previous one, keeping at most one selected.
        /// </summary>
        void Select(IUISelectionEntry entry);
    }
}
