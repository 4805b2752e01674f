namespace WorldBuilder
{
    /// <summary>
    /// Sets the mouse cursor for what the user is doing.
    /// </summary>
    public interface ICursorController
    {
        public enum Modes
        {
            Default, Normal = Default, Arrow = Default,
            Grab,
            Grabbing, Drag = Grabbing,
            Apply,
        }

        void SetCursor(Modes mode);
    }
}
