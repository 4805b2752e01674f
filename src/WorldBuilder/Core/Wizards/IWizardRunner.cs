using System;
using WorldBuilder.UI;

namespace WorldBuilder.Core.Wizards
{
    /// <summary>Runs the wizards of the plugins (WizzardRunner).</summary>
    public interface IWizardRunner
    {
        void RunWizard(IWizard wizard, Action onCancel = null);
    }
}
