/*
 * Serializable project record holding name, path and last-change date strings, plus fixed
 * thumbnail and description file names.
 */
using System;
namespace WorldBuilder.Core
{
    [System.Serializable]
    public struct ProjectData
    {
        public const string PROJECT_THUMBNAIL_FILE_NAME = "thumbnail.png";
        public const string PROJECT_DESCRIPTION_FILE_NAME = "description.txt";

        public string name;
        public string path;
        public string lastChangeDate;
    }
}
