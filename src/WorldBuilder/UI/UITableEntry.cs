/*
 * Holds one table row's selection state and the data attached by the caller; DataAs returns that
 * data as T, or null when it is null or of another type.
 */
namespace WorldBuilder.UI
{
    public class UITableEntry : IUITableEntry
    {
        public IUITableEntry.SelectedStates SelectedState { get { return m_SelectedState; } }

        private IUITableEntry.SelectedStates m_SelectedState;
        private object m_Data;

        public UITableEntry(IUITableEntry.SelectedStates selectedState, object data = null)
        {
            m_SelectedState = selectedState;
            m_Data = data;
        }

        public void SetSelectedState(IUITableEntry.SelectedStates selectedState)
        {
            m_SelectedState = selectedState;
        }

        public T DataAs<T>() where T : class
        {
            return m_Data as T;
        }
    }
}
