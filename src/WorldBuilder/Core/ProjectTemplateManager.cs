using System.Collections.Generic;
using System.Linq;
using Daltavio.Processes;
using WorldBuilder.Core.Processes;
using WorldBuilder.Plugins;

namespace WorldBuilder.Core
{
	/// <summary>Searches and loads the project templates.</summary>
	public static class ProjectTemplateManager
	{
		public static event System.Action<ProjectTemplate[]> OnTemplatesLoaded;


		/// <summary>
		/// Templates hands out a new array each time, so callers cannot change this list.
		/// </summary>
		private static List<ProjectTemplate> m_Templates = new List<ProjectTemplate>();

		private static bool m_Initialized = false;
		/// <summary>Gets if the templates are loaded. Attention setting this value has no effect!</summary>
		public static bool IsInitialized => m_Initialized;

		private static bool m_IsSearchingForTemplates = false;

		/// <summary>Gets if the templates are searched. Attention setting this value has no effect!</summary>
		public static bool IsSearchingForTemplates => m_IsSearchingForTemplates;

		/// <summary>All loaded project templates.</summary>
		public static ProjectTemplate[] Templates => m_Templates.ToArray();


		/// <summary>Searches the project templates and loads them afterwards.</summary>
		/// <param name="pluginProvider">The plugin provider that supplies the project template providers.</param>
		public static void FindTemplates(PluginProvider pluginProvider)
        {
			// Reset at the start so IsInitialized is false for the whole search and load.
			m_Initialized = false;
			m_IsSearchingForTemplates = true;

			List<IProjectTemplateProvider> pluginInstances = pluginProvider.GetPlugins<IProjectTemplateProvider>();

			ContainerProcess findProcess = new ContainerProcess("GetTemplatePathsProcess");
			List<GetProjectTemplatePathProcess> processes = new List<GetProjectTemplatePathProcess>();
			foreach (IProjectTemplateProvider instance in pluginInstances)
            {
				GetProjectTemplatePathProcess process = instance.CreateGetProjectTemplatePathProcess();

				// A provider that returns null has no templates to search and is skipped.
				if (process == null)
                {
					continue;
                }

				findProcess.Add(process);
				processes.Add(process);
			}

			// the paths found are loaded whatever the status: a provider whose search failed adds none
			findProcess.onFinished += (status) =>
			{
				List<string> locations = new List<string>();
				foreach (GetProjectTemplatePathProcess process in processes)
				{
					locations.AddRange(process.Paths);
				}

				LoadTemplates(locations);
			};

			findProcess.Start();
		}


		/// <summary>Reloads the project templates.</summary>
		///  <param name="paths">The paths of the project templates that should be loaded.</param>
		private static void LoadTemplates(List<string> paths)
        {
			// Cleared right away, so Templates is empty until loading ends.
			m_Templates.Clear();

			ContainerProcess loadProcess = new ContainerProcess("LoadProjectTemplatesProcess");
			foreach (string path in paths)
			{
				LoadProjectTemplateProcess loadTemplateProcess = new LoadProjectTemplateProcess(path);
				loadProcess.Add(loadTemplateProcess);

				loadTemplateProcess.onFinished += (status) =>
				{
					// Only Passed counts, and only with a template.
					if (status == Process.ProcessStatus.Passed)
					{
						if (loadTemplateProcess.Template != null)
						{
							m_Templates.Add(loadTemplateProcess.Template);
						}
					}
				};
			}

			// a template that failed to load is passed over (see above): the others are offered
			loadProcess.onFinished += (status) =>
			{
				SortTemplates();

				// Set before the event so handlers see IsInitialized true. IsSearchingForTemplates
				// is still true inside the handlers.
				m_Initialized = true;
				OnTemplatesLoaded?.Invoke(Templates);
				m_IsSearchingForTemplates = false;
			};

			loadProcess.Start();
		}

		/// <summary>Sorts the templates so the empty template is always the first.</summary>
		private static void SortTemplates()
        {
			// Looks for the template named exactly "Empty". If there is none, Remove does nothing
			// and nothing is inserted at the front.
			ProjectTemplate emptyTemplate = m_Templates.Find(x => x.Name == "Empty");
			m_Templates.Remove(emptyTemplate);
			m_Templates.OrderBy(x => x.Name);
			m_Templates.Reverse();
			if (emptyTemplate != null)
			{
				m_Templates.Insert(0, emptyTemplate);
			}
		}
	}
}
