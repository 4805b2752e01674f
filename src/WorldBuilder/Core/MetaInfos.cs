/*
 * Serializable data holder for display and portal fields; ProjectSettings nests one as its
 * MetaInfos field.
 */
using UnityEngine;

namespace WorldBuilder.Core
{
	[System.Serializable]
	public class MetaInfos
	{
		public bool IsNameVisible;
		public Color NameColor;
		public string Name;
		public string Description;
		public string IconAddress;
		public string PortalModelAddress;
		public string PortalTextureAddress;
	}
}
