/*
 * Serializable data holder; ProjectSettings nests one as its CreatorInfo field.
 */
namespace WorldBuilder.Core
{
	[System.Serializable]
	public class CreatorInfo
	{
		public string UUID;
		public bool LegalNoticeAsLink;
		public string LegalNotice;
		public string Copyright;
	}
}
