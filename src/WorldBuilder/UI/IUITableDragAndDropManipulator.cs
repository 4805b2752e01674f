namespace Worldbuilder.UI
{
    /// <summary>
    /// Drags table lines from one table to another.
    /// </summary>
    public interface IUITableDragAndDropManipulator
    {
    }
}
