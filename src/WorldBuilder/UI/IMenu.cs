namespace WorldBuilder.UI
{
    /// <summary>
    /// A menu of items that each open a page (the side bar, see <see cref="MenuController"/>).
    /// </summary>
    public interface IMenu
    {
        /// <summary>
        /// MenuController returns false when no item has this name, and then changes nothing.
        /// </summary>
        bool OpenMenuItem(string name);
    }
}
