using System;
using Daltavio.Processes;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>A plugin's wizard: a process that leads the user through its steps on the given root.</summary>
    public interface IWizard
    {
        string WizardName { get; }
        string WizardDescription { get; }
        /// <summary>
        /// When false, the wizard is not offered in the wizard list.
        /// </summary>
        bool VisibleInWizardList { get; }

        /// <summary>
        /// onCancel may be omitted.
        /// </summary>
        Process CreateRunProcess(VisualElement root, Action onCancel = null);
    }
}
