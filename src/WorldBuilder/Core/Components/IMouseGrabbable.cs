namespace WorldBuilder.Core.Components
{
    /// <summary>An object the mouse can grab and drag; Release ends the grab.</summary>
    public interface IMouseGrabbable
    {
        void Release();
    }
}
