/*
 * Toggles test mode when the builder setting "hopperPath" names a file that exists; otherwise it
 * shows a localized popup instead. The popup's second button opens the Settings menu at its Tools
 * item. Both paths return true. The sidebar and settings menu controllers come in through the
 * constructor and are used only by that button.
 */
using System.IO;
using WorldBuilder.UI;
using WorldBuilder.Plugins;
using UnityEngine;

namespace WorldBuilder.Core.Commands
{
    public class ToggleTestModeCommand : Command
    {
        private UISideBarController m_SideBarController;
        private UISettingsMenuController m_SettingsMenuController;

        public ToggleTestModeCommand(UISideBarController sideBarController, UISettingsMenuController settingsMenuController) {
            m_SideBarController = sideBarController;
            m_SettingsMenuController = settingsMenuController;
        }

        public override bool Do(IReferenceProvider referenceProvider)
        {
            // A missing setting reads as an empty string, which leads to the popup.
            string hopperExecutablePath = referenceProvider.BuilderSettings.ReadString("hopperPath", "");
            if (string.IsNullOrEmpty(hopperExecutablePath) || !File.Exists(hopperExecutablePath)) {
                ShowInfoPopup(referenceProvider);
                // Returning true means CommandSystem shows no error popup when only the info popup
                // appears.
                return true;
            } else {
                var testModeManager = GameObject.FindObjectOfType<TestModeManager>();
                // When no TestModeManager is in the scene, nothing is toggled.
                testModeManager?.ToggleTestMode();
                return true;
            }
        }

        private void ShowInfoPopup(IReferenceProvider referenceProvider) {
            var popupTitle = referenceProvider.LocalizationSystem.Localize("HOPPER_NOT_FOUND_POPUP_TITLE");
            var popupButtonLabelOk = referenceProvider.LocalizationSystem.Localize("POPUP_BUTTON_OK");
            var popupButtonLabelGoToSettings = referenceProvider.LocalizationSystem.Localize("HOPPER_NOT_FOUND_POPUP_GO_THERE_BUTTON");
            var popupTextContent = referenceProvider.LocalizationSystem.Localize("HOPPER_NOT_FOUND_POPUP_TEXT");

            var okButton = new PopupButton() { label = popupButtonLabelOk };
            var goToSettingsButton = new PopupButton() { label = popupButtonLabelGoToSettings };
            // Opens the Settings item in the sidebar, then the Tools item inside the settings
            // menu.
            goToSettingsButton.onClick += () => {
                m_SideBarController.OpenMenuItem("Settings");
                m_SettingsMenuController.OpenMenuItem("Tools");
            };

            // The OK button has no click handler.
            PopupButton[] popupButtons = new PopupButton[] { okButton, goToSettingsButton };
            referenceProvider.PopupSystem.ShowEmptyPopup(popupTitle, popupButtons, popupTextContent);
        }
    }
}
