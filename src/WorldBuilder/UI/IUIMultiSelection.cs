namespace WorldBuilder.UI
{
    /// <summary>
    /// A selection in which several entries can be selected at once.
    /// </summary>
    public interface IUIMultiSelection
    {
        /// <summary>
        /// Asked per index because several entries can be selected at the same time.
        /// </summary>
        bool IsSelectedByIndex(int index);
    }
}
