/*
 * Coroutine process that waits five seconds, gets the login plugins from the scene's
 * ReferenceProvider, waits until they report being logged in, and shows the projects screen 1.5
 * seconds later. If ExlusiveLoginHelper picks one plugin, only that plugin has to log in.
 * Otherwise every plugin is waited on.
 */
using Daltavio.Processes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WorldBuilder.Plugins;
using WorldBuilder.UI;

namespace WorldBuilder.Core.Processes
{
	public class AfterAllLoggedInShowProjectsScreenProcess : Process
	{
		public AfterAllLoggedInShowProjectsScreenProcess() : base("After All Logged In Show Projects Screen")
		{

		}

		protected override IEnumerator ProcessFunc()
		{
			yield return new WaitForSeconds(5f);

			ReferenceProvider referenceProvider = GameObject.FindObjectOfType<ReferenceProvider>();
			List<ILogin> loginPlugins = referenceProvider.PluginProvider.GetPlugins<ILogin>();

			ILogin exclusiveLoginPlugin = ExlusiveLoginHelper.FindExclusivePlugin(loginPlugins);
			if (exclusiveLoginPlugin != null)
			{
				yield return new WaitUntil(() => exclusiveLoginPlugin.IsLoggedIn);
			}
			else
			{
				// Plugins are awaited one after another. An empty list goes straight on to the
				// delay.
				foreach (var plugin in loginPlugins)
				{
					yield return new WaitUntil(() => plugin.IsLoggedIn);
				}
			}

			yield return new WaitForSeconds(1.5f);
			UIProjectsScreenController uiProjectsController = GameObject.FindObjectOfType<UIProjectsScreenController>();
			uiProjectsController.Show(false);
		}
	}
}
