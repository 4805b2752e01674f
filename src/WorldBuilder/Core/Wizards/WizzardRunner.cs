using System.Collections.Generic;
using Daltavio.Processes;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.UI;

namespace WorldBuilder.Core.Wizards
{
	/// <summary>The wizard runner class.</summary>
	public class WizzardRunner : MonoBehaviour, IWizardRunner
	{
		[SerializeField]
		private UICustomThemeLoader m_CustomThemeLoader = null;
		[SerializeField]
		private UIDocument m_Document = null;
		[SerializeField]
		private ReferenceProvider m_ReferenceProvider = null;


		private void Start()
		{
			// The wizard UI stays hidden until a wizard runs.
			m_Document.enabled = false;
		}

		/// <summary>Runs a list of wizards.</summary>
		/// <param name="names">An array with the names of the wizards. They are executed in the same order as the are within this array.</param>
		/// <param name="onCancel">The action that gets invoked when the wizards process is prematurely ended by an external call of cancel.</param>
		public void RunWizards(string[] names, System.Action onCancel = null)
		{
			List<IWizard> wizardList = m_ReferenceProvider.PluginProvider.GetPlugins<IWizard>();

			// Shown once for the whole chain, and every wizard draws into the same root.
			VisualElement root = ShowUi();

			ContainerProcess runWizadsProcess = new ContainerProcess("Wizards");

			// Hides the UI when the chain ends. onCancel runs here only for a canceled status.
			runWizadsProcess.onFinished += (status) =>
			{
				HideUi();

				if (status == Process.ProcessStatus.Canceled)
				{
					onCancel?.Invoke();
				}
			};


			// Names are processed in array order. A name with no matching wizard is logged and
			// skipped.
			Process previousWizardProcess = null;
			foreach (string name in names)
			{
				IWizard wizard = wizardList.Find(x => x.WizardName == name);
				if (wizard != null)
				{
					Process wizardProcess = wizard.CreateRunProcess(root, onCancel);
					// Each process is added with the one before it, and the first is added with
					// null.
					runWizadsProcess.Add(wizardProcess, previousWizardProcess);

					previousWizardProcess = wizardProcess;
				}
				else
				{
					Debug.LogError("Couldn't find wizard with name: " + name);
				}
			}

			runWizadsProcess.Start();
		}

		/// <summary>Runs a wizard by its name.</summary>
		/// <param name="name">The wizards name.</param>
		/// <param name="onCancel">The action that gets invoked when the wizards process is prematurely ended by an external call of cancel.</param>
		public void RunWizardByName(string name, System.Action onCancel = null)
		{
			List<IWizard> wizardList = m_ReferenceProvider.PluginProvider.GetPlugins<IWizard>();

			IWizard wizard = wizardList.Find(x => x.WizardName == name);

			// A name with no match yields null, which RunWizard ignores.
			RunWizard(wizard, onCancel);
		}

		/// <summary>Runs a wizard by its instance.</summary>
		/// <param name="wizard">The wizards instance.</param>
		/// <param name="onCancel">The action that gets invoked when the wizards process is prematurely ended by an external call of cancel.</param>
		public void RunWizard(IWizard wizard, System.Action onCancel = null)
		{
			if (wizard == null)
			{
				return;
			}

			VisualElement root = ShowUi();
			Process wizardProcess = wizard.CreateRunProcess(root, onCancel);

			wizardProcess.onFinished += (status) =>
			{
				HideUi();

				if (status == Process.ProcessStatus.Canceled)
				{
					onCancel?.Invoke();
				}
			};

			wizardProcess.Start();
		}


		private VisualElement ShowUi()
		{
			m_Document.enabled = true;
			m_CustomThemeLoader.ApplyCustomTheme(m_Document);

			// Wizards draw into the document root's first child, which is cleared of any earlier
			// wizard's content.
			VisualElement root = m_Document.rootVisualElement[0];
			root.Clear();
			return root;
		}

		private void HideUi()
		{
			m_Document.enabled = false;
		}
	}
}
