/*
 * Serializable settings record grouping CreatorInfo, MetaInfos, a domain string and a multi-user
 * flag.
 */
using UnityEngine;

namespace WorldBuilder.Core
{
	[System.Serializable]
	public class ProjectSettings
	{
		public const string PROJECT_SETTINGS_FILE_NAME = "projectSettings.json";

		public CreatorInfo CreatorInfo;
		public MetaInfos MetaInfos;
		public string Domain;
		public bool IsMultiUser;
	}
}
