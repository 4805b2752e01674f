namespace WorldBuilder.UI
{
    /// <summary>
    /// The data and selection state of one table line (its userData).
    /// </summary>
    public interface IUITableEntry
    {
        /// <summary>
        /// Undefined is 0, so an unset state reads Undefined, not Unselected.
        /// </summary>
        public enum SelectedStates
        {
            Undefined,
            Unselected,
            Selected,
            PrimarySelected,
        }

        SelectedStates SelectedState { get; }
        T DataAs<T>() where T : class;
    }
}
