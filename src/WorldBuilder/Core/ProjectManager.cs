using System.Collections.Generic;
using System.IO;
using UnityEngine;
using WorldBuilder.UI;

namespace WorldBuilder.Core
{
	/// <summary>Manages the projects on this editor instance.</summary>
	public static class ProjectManager
	{
		private static Project currentProject;

		public static event System.Action<Project> OnProjectLoaded;


		/// <summary>The list of all projects on this editor instance.</summary>
		public static List<ProjectData> Projects => m_Projects.projects;

		/// <summary>The the current loaded project on this editor instance.</summary>
		public static Project CurrentProject => currentProject;

		/// <summary>Sets if the current project is loaded.</summary>
		public static bool IsProjectLoaded => currentProject != null;
		

		/// <summary>
		/// The user's Documents/Projects folder, used only as the default place for new projects.
		/// </summary>
		private static string ProjectsFolder => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "Projects");

		/// <summary>
		/// The list is kept per installation in persistentDataPath; the project folders themselves
		/// can be anywhere.
		/// </summary>
		private static string ProjectListFilePath => Path.Combine(Application.persistentDataPath, "projects.json");

		// since som methode of this class are static we cold not add the references vie the inspector, therefore we need to get them via awake, unfortunately no static method works then...
		private static PopupSystem PopupSystem
		{
			get
			{
				// Found once and cached. While the scene has no PopupSystem it stays null and is
				// searched for again on each access.
				if (m_PopupSystem == null)
				{
					m_PopupSystem = Object.FindObjectOfType<PopupSystem>();
				}
				return m_PopupSystem;
			}
		}

		/// <summary>Gets the default folder for the projects - Fallback folder if no projects where found.</summary>
		public static string DefaultProjectsFolder
		{
			get
			{
				if (!Directory.Exists(ProjectsFolder))
				{
					Directory.CreateDirectory(ProjectsFolder);
				}

				return ProjectsFolder;
			}
		}

		/// <summary>Finds all projects.</summary>
		public static void FindProjects()
		{
			// Cleared first so that a missing list file leaves an empty list, not old entries.
			m_Projects.projects.Clear();
			string filePath = ProjectListFilePath;
			if (!File.Exists(filePath))
			{
				return;
			}

			// Replaces the whole list object, not just its contents.
			m_Projects = JsonUtility.FromJson<ProjectList>(File.ReadAllText(filePath));

			// Runs backwards so RemoveAt does not skip the entry after a removed one. Removed
			// entries are dropped in memory only and stay in the file until the next save.
			for (int i = m_Projects.projects.Count - 1; i >= 0; i--)
			{
				ProjectData projectData = m_Projects.projects[i];

				// check if project exists in the folder - if not, remove it from the list.
				if (!Directory.Exists(projectData.path))
				{
					m_Projects.projects.RemoveAt(i);
				}
				else
				{
					m_Projects.projects[i] = projectData;
				}
			}
		}

		/// <summary>Adds an existing project to this editor instance list of projects.</summary>
		public static void AddExistingProject(string projectsDirectory)
		{
			Debug.Log("Add path: " + projectsDirectory);

			if (!Directory.Exists(projectsDirectory)) return;

			// Duplicates are found by exact path string.
			foreach (ProjectData data in m_Projects.projects)
			{
				if (data.path == projectsDirectory)
				{
					PopupSystem.ShowOkPopup("Add project", $"The project at the path \"{projectsDirectory}" + "\" is already in the projects list.");
					return;
				}
			}

			DirectoryInfo d = new DirectoryInfo(projectsDirectory);

			ProjectData pd = new ProjectData
			{
				name = d.Name,
				path = projectsDirectory,
				lastChangeDate = System.DateTime.Now.ToString()
			};

			// New entries go to the front, so the most recently added project comes first.
			m_Projects.projects.Insert(0, pd);

			Debug.Log("m_Projects count: " + m_Projects.projects.Count);
			SaveProjectList();
		}

		/// <summary>Creates a new project.</summary>
		public static ProjectData CreateProject(string projectName, string projectsDirectory, ProjectTemplate template)
		{
			//String without tailing white spaces
			projectName = projectName.Trim();

			//Project directory
			string projectDirectory = Path.Combine(projectsDirectory, projectName);
			Debug.Log(projectDirectory);
			if (!Directory.Exists(projectDirectory))
			{
				Directory.CreateDirectory(projectDirectory);
			}

			// The copy also goes into a folder that already exists with this name.
			Utils.FileHelper.CopyDirectory(template.ProjectPath, projectDirectory);

			//Copy banner image
			string bannerPath = Path.Combine(projectDirectory, "thumbnail.png");
			if (File.Exists(template.BannerPath))
			{
				File.Copy(template.BannerPath, bannerPath, true);
			}

			//Write description textfile
			string descriptionPath = Path.Combine(projectDirectory, "description.txt");
			// A description.txt that came with the template's project folder is kept; a new one is
			// written only if none exists.
			if (!File.Exists(descriptionPath))
			{
				File.WriteAllText(descriptionPath, template.Description);
			}

			//Create and Reload the project list
			ProjectData data = new ProjectData
			{
				name = projectName,
				path = projectDirectory,
				lastChangeDate = System.DateTime.Now.ToString()
			};

			m_Projects.projects.Insert(0, data);

			SaveProjectList();

			return data;
		}

		/// <summary>Sets the current project.</summary>
		public static void SetCurrentProject(Project project)
		{
			currentProject = project;
			OnProjectLoaded?.Invoke(project);
		}

		/// <summary>Deletes a project.</summary>
		public static void DeleteProject(ProjectData projectData)
		{
			if (Directory.Exists(projectData.path))
			{
				// When the folder is already gone, nothing changes, including the list.
				Directory.Delete(projectData.path, true);

				m_Projects.projects.Remove(projectData);

				if (currentProject != null && currentProject.Path == projectData.path)
				{
					// Only the reference is cleared; OnProjectLoaded is not raised.
					currentProject = null;
				}

				SaveProjectList();
			}
		}

		/// <summary>Renames a project</summary>
		public static ProjectData RenameProject(ProjectData projectData, string newName)
		{
			//Create and Reload the project list;
			ProjectData newProjData = new ProjectData
			{
				name = newName,
				lastChangeDate = System.DateTime.Now.ToString(),
			};

			// Gets the parent folder from string lengths, which assumes the path ends with a
			// separator plus the name. Example: "C:/P/Old" (8 chars) with name "Old" (3) keeps
			// 8-1-3 = 4 chars, "C:/P".
			string searchForwardDir = projectData.path.Remove(projectData.path.Length -1 - projectData.name.Length);
			newProjData.path = Path.Combine(searchForwardDir, newName);

			// Only the project list is checked here, not the disk.
			foreach (ProjectData projData in m_Projects.projects)
			{
				if (projData.path == newProjData.path)
				{
					PopupSystem.ShowOkPopup("Renaming of project", $"Renaming of project to \"{newName}" + "\" failed because a project at the location with the same name extists!");
					return projectData;
				}
			}

			Directory.Move(projectData.path, newProjData.path);

			for (int i = 0; i < m_Projects.projects.Count; i++)
			{
				if (m_Projects.projects[i].path == projectData.path)
				{
					// The new entry takes the old one's place in the list and copies no other
					// fields from it.
					m_Projects.projects[i] = newProjData;
					break;
				}
			}
 
			SaveProjectList();

			return newProjData;
		}

		private static void SaveProjectList()
		{
			string json = JsonUtility.ToJson(m_Projects);
			File.WriteAllText(ProjectListFilePath, json);
		}

		private static PopupSystem m_PopupSystem = null;

		private static ProjectList m_Projects = new ProjectList();
	}
}
