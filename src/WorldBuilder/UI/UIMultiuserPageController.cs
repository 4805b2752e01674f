/*
 * Builds the multi-user settings page: a toggle, an address field and a port field. Each is loaded
 * from and written back to the project settings keys MultiuserEnable, MultiuserAddress and
 * MultiuserPort. The fields are filled without change notifications, so opening the page writes
 * nothing; after that, each edit is written immediately. The toggle also enables or disables the
 * address and port fields, which start enabled only when the stored flag is true.
 */
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
    public class UIMultiuserPageController : MonoBehaviour
    {
        [SerializeField]
        private UIElementFactory m_ElementFactory;
        [SerializeField]
        private ReferenceProvider m_ReferenceProvider;

        bool m_IsOpen;
        VisualElement m_PageRoot;

        public void BuildPage(bool open, VisualElement pageRoot)
        {
            m_IsOpen = open;
            if (!open)
            {
                return;
            }

            pageRoot.Clear();
            m_PageRoot = pageRoot;
            BuildPageContent();
            m_ElementFactory.CreateHelpButton(pageRoot, "world-builder-multi-user-menu");

            m_IsOpen = true;
        }

        void BuildPageContent()
        {
            m_ElementFactory.CreateLabelLocalized(m_PageRoot, "WORLD_MENU_MULTIUSER_LABEL", LabelStyles.Title);
            // Defaults apply when a key is missing: multi-user off, an empty address and port
            // 8080.
            bool isMultiUserEnabled = m_ReferenceProvider.Project.ProjectSettings.ReadBool("MultiuserEnable", false);
            Toggle enableMultiUserToggle = m_ElementFactory.CreateToggleLocalized(m_PageRoot, "WORLD_MENU_MULTIUSER_ACTIVATE_TOGGLE", isMultiUserEnabled, ToggleStyles.RightSide_LowText, "", "");
            string multiUserAddress = m_ReferenceProvider.Project.ProjectSettings.ReadString("MultiuserAddress", "");
            TextField addressTextField = m_ElementFactory.CreateTextFieldLocalized(m_PageRoot, "WORLD_MENU_MULTIUSER_ADDRESS", TextFieldStyles.Localized);
            // Filling without notify keeps the callbacks registered below from firing and
            // rewriting the stored value during setup.
            addressTextField.SetValueWithoutNotify(multiUserAddress);
            addressTextField.SetEnabled(isMultiUserEnabled);
            int multiuserPort = m_ReferenceProvider.Project.ProjectSettings.ReadInt("MultiuserPort", 8080);
            IntegerField portIntField = m_ElementFactory.CreateIntegerFieldLocalized(m_PageRoot, "WORLD_MENU_MULTIUSER_PORT", "", "", TextFieldStyles.Localized);
            portIntField.SetValueWithoutNotify(multiuserPort);
            portIntField.SetEnabled(isMultiUserEnabled);
            // Registered after both fields exist, because the callback captures them to switch
            // their enabled state together with the stored flag.
            enableMultiUserToggle.RegisterValueChangedCallback(enabled =>
            {
                addressTextField.SetEnabled(enabled.newValue);
                portIntField.SetEnabled(enabled.newValue);
                m_ReferenceProvider.Project.ProjectSettings.WriteBool("MultiuserEnable", enabled.newValue);
            });
            addressTextField.RegisterValueChangedCallback(address =>
            {
                m_ReferenceProvider.Project.ProjectSettings.WriteString("MultiuserAddress", address.newValue);
            });
            portIntField.RegisterValueChangedCallback(port =>
            {
                m_ReferenceProvider.Project.ProjectSettings.WriteInt("MultiuserPort", port.newValue);
            });
        }
    }
}
