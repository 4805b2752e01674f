/*
 * Logs out of the login plugins and then starts the process that shows the projects screen. If an
 * exclusive login plugin is found, only it logs out; otherwise every login plugin logs out, from
 * last to first.
 */
using System.Collections.Generic;
using UnityEngine;

using WorldBuilder.Core.Processes;
using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Commands
{
	public class LogoutCommand : Command
	{
		public override bool Do(IReferenceProvider referenceProvider)
		{
			List<ILogin> loginPlugins = GetLoginPlugins();
			ILogin exclusivePlugin = ExlusiveLoginHelper.FindExclusivePlugin(loginPlugins);
			if (exclusivePlugin != null)
			{
				exclusivePlugin.Logout();
			}
			else
			{
				for (int i = loginPlugins.Count - 1; i >= 0; i--)
				{
					loginPlugins[i].Logout();
				}
			}

			AfterAllLoggedInShowProjectsScreenProcess process = new AfterAllLoggedInShowProjectsScreenProcess();
			process.Start();

			return true;
		}

		private List<ILogin> GetLoginPlugins()
		{
			// The plugin list comes from the ReferenceProvider found in the scene, not from the
			// provider passed to Do.
			return Object.FindObjectOfType<ReferenceProvider>().PluginProvider.GetPlugins<ILogin>();
		}
	}
}
