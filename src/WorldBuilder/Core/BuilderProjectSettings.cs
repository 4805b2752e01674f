namespace WorldBuilder.Core
{
    /// <summary>The builder's own settings of a project (builderProjectSettings.json), read and written with JsonUtility.</summary>
    [System.Serializable]
    public class BuilderProjectSettings
    {
        public const string FILE_NAME = "builderProjectSettings.json";

        /// <summary>
        /// The fields are public because JsonUtility writes only those; renaming one loses its
        /// value in existing files.
        /// </summary>
        public string LastOpenLocation;
        public string[] WizardsToRunAtOpen;
        public int[] FixedSlotSelectedAssetIndices;
        public int[] DynamicSlotSelectedAssetIndices;
        public string[] DynamicSlotsAssignedAssets;
    }
}
