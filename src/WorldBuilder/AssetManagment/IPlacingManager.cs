namespace WorldBuilder.AssetManagment
{
    /// <summary>Places assets into the location and keeps the placing toolbar's slots (PlacingManager).</summary>
    public interface IPlacingManager
    {
        /// <summary>
        /// Writes the slots' selected indices and assigned assets into the current project.
        /// </summary>
        void SavePlacingSlots();
    }
}
