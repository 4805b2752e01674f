/*
 * Runs a local test session for the current location. It exports the location into the project's
 * test folder, rewrites the VRML to point at a local HTTP server, writes a server config and
 * starts HttpServer.exe. In Hopper mode it also starts the Hopper launcher with that VRML URL. All
 * steps run as one ContainerProcess chain. Started processes are registered in
 * ExternalProcessManager under fixed keys so the exit coroutine can end them, and
 * m_IsStartupCompleted and m_ExitCoroutine coordinate startup with exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Daltavio.Processes;
using Daltavio.Utils;
using UnityEngine;
using WorldBuilder.Core.Commands;
using WorldBuilder.Core.Processes;
using WorldBuilder.Core.Utils;
using WorldBuilder.Core.Vrml;
using WorldBuilder.Plugins;
using WorldBuilder.Publishing;

namespace WorldBuilder.Core
{
	/// <summary>A manager of the test mode.</summary>
	public class TestModeManager : MonoBehaviour
	{
		/// <summary>
		/// Builder settings key for the Hopper executable path; a missing entry reads as an empty
		/// path.
		/// </summary>
		public const string SETTINGS_HOPPER_PATH_KEY = "hopperPath";
		/// <summary>
		/// Global parameter written true on entering with Hopper and false when exit completes.
		/// </summary>
		public const string IS_TEST_MODE_ACTIVE_KEY = "isTestModeActive";


		[SerializeField]
		private ReferenceProvider m_ReferenceProvider = null;
		[SerializeField]
		private ExternalProcessManager m_ExternalProcessManager = null;

		/// <summary>
		/// False from EnterTestMode until a step fails or the last step passes; the exit coroutine
		/// waits on it.
		/// </summary>
		private bool m_IsStartupCompleted = false;
		/// <summary>
		/// Non-null while an exit runs, so repeated ExitTestMode calls start only one coroutine.
		/// </summary>
		private Coroutine m_ExitCoroutine = null;

		private const string WORLD_BUILDER_LOADER_ASSET_BUNDLE_NAME = "world-builder-loader";

		/// <summary>
		/// Keys under which started processes are registered in ExternalProcessManager and later
		/// ended.
		/// </summary>
		private const string HTTP_SERVER_EXTERNAL_PROCESS_NAME = "http-server-process";
		private const string HOPPER_EXTERNAL_PROCESS_NAME = "hopper-process";


		private bool m_IsTestModeActive = false;
		/// <summary>gets if the test mode is active.</summary>
		public bool IsTestModeActive => m_IsTestModeActive;


		/// <summary>
		/// Raised with true only when entering with Hopper, and with false when exit completes.
		/// </summary>
		public event System.Action<bool> onIsActiveChanged;
		public event System.Action onPreparationsAreCompleted;
		public event System.Action onVRMLCreationIsCompleted;
		public event System.Action onSerializeWorldIsCompleted;
		public event System.Action onStartServerIsCompleted;
		public event System.Action onStartHopperIsCompleted;


		/// <summary>
		/// Toggles the test mode.
		/// </summary>
		public void ToggleTestMode()
		{
			if (!m_IsTestModeActive)
			{
				// EnterTestModeWithHopper is handed to the save-prompt command as the action to
				// continue with; the no-Hopper path is reached only through
				// EnterTestModeWithoutHopper.
				AskForSavingLoadedLocationCommand command = new AskForSavingLoadedLocationCommand(EnterTestModeWithHopper);
				command.Execute();
			}
			else
			{
				ExitTestMode();
			}
		}

		/// <summary>
		/// Exits the test mode.
		/// </summary>
		public void ExitTestMode()
		{
			if (m_ExitCoroutine == null && m_IsTestModeActive)
			{
				m_ExitCoroutine = StartCoroutine(ExitTestModeCoroutine());
			}
		}

		/// <summary>
		/// Enters the test mode and starts the test server without the Hopper launcher.
		/// </summary>
		public void EnterTestModeWithoutHopper()
        {
			EnterTestMode(false);
		}

		/// <summary>
		/// Enters the test mode and starts the test server with the Hopper launcher.
		/// </summary>
		private void EnterTestModeWithHopper()
		{
			EnterTestMode(true);
		}

		private void EnterTestMode(bool startHopper)
		{
			m_IsStartupCompleted = false;
			m_IsTestModeActive = true;

			// Only Hopper mode announces activation and writes the global flag; exit still writes
			// false in both modes.
			if (startHopper)
			{
				onIsActiveChanged?.Invoke(m_IsTestModeActive);
				m_ReferenceProvider.GlobalParameters.WriteBool(IS_TEST_MODE_ACTIVE_KEY, true);
			}

			Project project = ProjectManager.CurrentProject;
			Location location = LocationManager.CurrentLocation;
			string hopperPath = m_ReferenceProvider.BuilderSettings.ReadString(SETTINGS_HOPPER_PATH_KEY, "");
			string hopperArguments = $"-vrml \"http://localhost:8000/download/{location.Name}.vrml\"";
			string configPath = "HttpServer/config.json";
			// Backslashes become forward slashes, so "C:\P\Test" is passed as "C:/P/Test".
			string serverContentPath = project.TestPath.Replace('\\', '/');
			string httpServerPath = "HttpServer/HttpServer.exe";
			ContainerProcess testModeProcess = new ContainerProcess("PlayProcess");


			Export export = new Export(project, "test");
			ExportProcess exportProcess = new ExportProcess(m_ReferenceProvider, export, project, new List<Location>
				{
					location
				});

			exportProcess.onFinished +=
				(status) =>
				{
					if (status == Process.ProcessStatus.Passed)
					{
						CompleteExport(export, project, location);
					}
					else
					{
						// Marking startup complete on failure keeps a pending exit from waiting
						// forever.
						m_IsStartupCompleted = true;
					}

					if (status == Process.ProcessStatus.Passed && startHopper)
					{
						onVRMLCreationIsCompleted?.Invoke();
						onSerializeWorldIsCompleted?.Invoke();
					}
				};


			CreateTestModeServerConfigProcess createConfigProcess = new CreateTestModeServerConfigProcess(configPath, serverContentPath);

			createConfigProcess.onFinished +=
				(status) =>
				{
					if (status != Process.ProcessStatus.Passed)
					{
						m_IsStartupCompleted = true;
					}
				};
			StartExternalProcess startHttpServerProcess = new StartExternalProcess(httpServerPath, "", ExitTestMode);

			startHttpServerProcess.onFinished +=
				(status) =>
				{
					if (status == Process.ProcessStatus.Passed)
					{
						m_ExternalProcessManager.AddExternalProcess(HTTP_SERVER_EXTERNAL_PROCESS_NAME, startHttpServerProcess.Process);

						// Without Hopper the server is the last step, so its success ends startup.
						if (!startHopper)
						{
							m_IsStartupCompleted = true;
						}
						else
                        {
							onStartServerIsCompleted?.Invoke();
						}
					}
					else
					{
						m_IsStartupCompleted = true;
					}
				};

			StartExternalProcess startHopperProcess = new StartExternalProcess(hopperPath, hopperArguments, ExitTestMode);

			startHopperProcess.onFinished +=
				(status) =>
				{
					if (status == Process.ProcessStatus.Passed)
					{
						m_ExternalProcessManager.AddExternalProcess(HOPPER_EXTERNAL_PROCESS_NAME, startHopperProcess.Process);
						onStartHopperIsCompleted?.Invoke();
						m_IsStartupCompleted = true;

						// Watches the Hopper process so that closing the launcher leaves test
						// mode.
						StartCoroutine(ExitCheckCoroutine(startHopperProcess.Process));
					}
					else
					{
						m_IsStartupCompleted = true;
					}
				};


			testModeProcess.Add(exportProcess);
			// Each step is added with its predecessor as second argument: export, config, server,
			// then Hopper.
			testModeProcess.Add(createConfigProcess, exportProcess);
			testModeProcess.Add(startHttpServerProcess, createConfigProcess);

			if (startHopper)
			{
				testModeProcess.Add(startHopperProcess, startHttpServerProcess);
			}

			testModeProcess.Start();

			if (startHopper)
			{
				// Fires right after Start returns, not when the chain finishes.
				onPreparationsAreCompleted?.Invoke();
			}
		}

		private void CompleteExport(Export export, Project project, Location location)
		{
			//Replace the test folder
			if (Directory.Exists(project.TestPath))
			{
				// Directory.Move fails if the target exists, so the old test folder is removed
				// first.
				Directory.Delete(project.TestPath, true);
			}
			Directory.Move(export.ExportPath, project.TestPath);

			//Replace the Server related data with test data
			string vrmlPath = Path.Combine(project.TestPath, location.Name + ".vrml");
			PatchVrml(vrmlPath);
		}

		/// <summary>
		/// Writes the test data into the vrml.
		/// </summary>
		/// <param name="path">The path where the vrml is located.</param>
		private void PatchVrml(string path)
		{
			string vrmlData = File.ReadAllText(path);

			// Points the VRML at the local server's download route.
			vrmlData = VrmlGenerator.InsertData(vrmlData, "%DOMAIN%", "http://localhost:8000/download/");
			vrmlData = VrmlGenerator.InsertData(vrmlData, "%DESCRIPTION%", "Test Domain");


			File.WriteAllText(path, vrmlData);
		}


		private IEnumerator ExitTestModeCoroutine()
		{
			// Waits frame by frame until startup has settled, so processes still being registered
			// are ended too.
			while (!m_IsStartupCompleted)
			{
				yield return null;
			}

			// Without Hopper nothing is registered under this key, so EndExternalProcess logs an
			// error here.
			m_ExternalProcessManager.EndExternalProcess(HOPPER_EXTERNAL_PROCESS_NAME);
			m_ExternalProcessManager.EndExternalProcess(HTTP_SERVER_EXTERNAL_PROCESS_NAME);
			yield return null;

			m_IsTestModeActive = false;
			onIsActiveChanged?.Invoke(m_IsTestModeActive);

			m_ReferenceProvider.GlobalParameters.WriteBool(IS_TEST_MODE_ACTIVE_KEY, false);

			// Clearing the handle lets a later ExitTestMode start a new exit.
			m_ExitCoroutine = null;
		}

		private IEnumerator ExitCheckCoroutine(System.Diagnostics.Process process)
		{
			while (m_IsTestModeActive)
            {
				process.Refresh();

				try
                {
					// HasExited throws InvalidOperationException when no process is associated;
					// that case is treated as an exit as well.
					if (process.HasExited)
					{
						ExitTestMode();
						yield break;
					}
				}
				catch (InvalidOperationException)
				{
					ExitTestMode();
					yield break;
				}

				yield return null;
			}
		}
	}
}
