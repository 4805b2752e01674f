using UnityEngine;

namespace WorldBuilder.Core
{
	/// <summary>A project template.</summary>
	public class ProjectTemplate
	{
		private string m_Name;
		private string m_Description;
		private string m_BannerPath;
		/// <summary>
		/// The banner is kept both as a path and as a loaded texture.
		/// </summary>
		private Texture2D m_BannerTexture;
		private string m_ProjectPath;


		/// <summary>The name of the project template.</summary>
		public string Name => m_Name;

		/// <summary>The description of the project template.</summary>
		public string Description => m_Description;

		/// <summary>The path of the project template's banner image.</summary>
		public string BannerPath => m_BannerPath;

		/// <summary>The texture of the project template's banner image.</summary>
		public Texture2D BannerTexture => m_BannerTexture;

		/// <summary>The path of the project template's folder.</summary>
		public string ProjectPath => m_ProjectPath;

		/// <summary>The constructor of the ProjectTemplate class.</summary>
		/// <param name="name">The name of the project template.</param>
		/// <param name="description">The description of the project template.</param>
		/// <param name="bannerPath">The path of the project template's banner image.</param>
		/// <param name="bannerTexture">The texture of the project template's banner image.</param>
		/// <param name="projectPath">The path of the project template's folder.</param>
		public ProjectTemplate(string name, string description, string bannerPath, Texture2D bannerTexture, string projectPath)
		{
			// Values are set only here and exposed read-only afterwards. Nulls are accepted,
			// because nothing is checked.
			m_Name = name;
			m_Description = description;
			m_BannerPath = bannerPath;
			m_BannerTexture = bannerTexture;
			m_ProjectPath = projectPath;
		}
	}
}
