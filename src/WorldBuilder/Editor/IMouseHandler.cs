namespace WorldBuilder.Editor
{
    /// <summary>Where the mouse is and what it hits (MouseHandler).</summary>
    public interface IMouseHandler
    {
        /// <summary>Whether the mouse is over the location view (and not over another page such as the logic editor).</summary>
        bool IsInLocationView { get; }
    }
}
