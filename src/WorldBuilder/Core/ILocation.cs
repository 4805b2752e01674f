namespace WorldBuilder.Core
{
    /// <summary>A location of the open project, as plugins and systems see it.</summary>
    public interface ILocation
    {
        /// <summary>
        /// Location returns its folder name here.
        /// </summary>
        string Name { get; }

        /// <summary>The path of the location's logic (node) file.</summary>
        string LogicPath { get; }
    }
}
