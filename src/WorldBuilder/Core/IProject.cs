using System.Collections.Generic;
using WorldBuilder.Publishing;
using WorldBuilder.Settings;

namespace WorldBuilder.Core
{
    /// <summary>The project that is open in the builder, as plugins and systems see it.</summary>
    public interface IProject
    {
        string Name { get; }
        string Path { get; }
        string AssetPath { get; }
        string BuilderProjectSettingsFileName { get; }

        /// <summary>The key-value settings of the project (projectSettings.json).</summary>
        ISettingsSystem ProjectSettings { get; }

        /// <summary>
        /// Callers only see each location's name and logic path.
        /// </summary>
        IEnumerable<ILocation> ILocations { get; }

        void AddPublishingTarget(PublishingTarget publishingTarget);
        void SavePublishingTargetList();
    }
}
