using Daltavio.Processes;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Shows the progress of running processes.
    /// </summary>
    public interface IUIProgressScreen
    {
        /// <summary>
        /// Takes the same Process type that IWizard.CreateRunProcess returns.
        /// </summary>
        void Show(Process process);
    }
}
