using System.Collections.Generic;

namespace WorldBuilder.Core
{
    /// <summary>The known projects of this editor instance (persistentDataPath/projects.json).</summary>
    [System.Serializable]
    public class ProjectList
    {
        /// <summary>
        /// A public field so JsonUtility writes and reads it as the "projects" array.
        /// </summary>
        public List<ProjectData> projects = new List<ProjectData>();
    }
}
