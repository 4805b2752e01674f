/*
 * Exports the chosen locations under a name. It creates a new export for the project and runs the
 * export process behind a progress screen. On success the export is recorded in the project.
 */
using System.Collections.Generic;
using System.IO;

using Daltavio.Processes;

using WorldBuilder.Core.Processes;
using WorldBuilder.Plugins;
using WorldBuilder.Publishing;

namespace WorldBuilder.Core.Commands
{
	public class ExportCommand : Command
	{
		private string m_Name;
		private List<Location> m_SelectedLocations;
		public ExportCommand(string name,
							List<Location> selectedLocations)
		{
			m_Name = name;
			m_SelectedLocations = selectedLocations;
		}

		/// <summary>
		/// Returns true once the process has started; the outcome is handled in onFinished.
		/// </summary>
		public override bool Do(IReferenceProvider referenceProvider)
		{
			Project project = referenceProvider.Project as Project;

			Export newExport = new Export(project, m_Name);
			ExportProcess exportProcess = new ExportProcess(referenceProvider, newExport, project, m_SelectedLocations);
			exportProcess.onFinished += (Process.ProcessStatus status) =>
			{
				if (status == Process.ProcessStatus.Successful)
				{
					project.AddExport(newExport);
				}
				else
				{
					// Any other status removes the export's folder and everything in it.
					Directory.Delete(newExport.ExportPath, true);
				}
			};

			referenceProvider.ProgressScreen.Show(exportProcess);
			exportProcess.Start();
			return true;
		}
	}
}
