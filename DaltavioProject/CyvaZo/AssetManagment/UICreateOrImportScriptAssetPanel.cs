/*
 * Builds a window inside the HUD element with two large buttons, one to create and one to import a
 * script asset, and each opens its own popup. The window and its parent are kept in static fields
 * so CloseWindow can remove them later, which means only one window is tracked at a time. Each
 * button first opens its popup and then closes the window. The create popup checks the name on
 * every change and enables its button only for a valid folder name. The import popup passes the
 * first selected folder to ScriptCreator.Import.
 */
using CyvaZo.AssetCreation;
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.UI;
using WorldBuilder.Misc;
using WorldBuilder.Plugins.UI;

namespace CyvaZo.AssetManagment
{
    public static class UICreateOrImportScriptAssetPanel
    {
        /// <summary>
        /// Name of the element looked up under the HUD root. If it is not found, no window is
        /// created.
        /// </summary>
        private const string PARENT_NAME = "HUD";
        private const string CREATE_LABEL_KEY = "SCRIPT_ASSET_CREATE_LABEL";
        private const string CREATE_LABEL_SUBCAPTION = "SCRIPT_ASSET_CREATE_SUBCAPTION";
        /// <summary>
        /// Serves as the icon name, the create popup's button label, and the key SetButtonEnabled
        /// uses to find that button.
        /// </summary>
        private const string CREATE_ICON_NAME = "Create";
        private const string IMPORT_LABEL_KEY = "SCRIPT_ASSET_IMPORT_LABEL";
        private const string IMPORT_LABEL_SUBCAPTION = "SCRIPT_ASSET_IMPORT_SUBCAPTION";
        private const string IMPORT_ICON_NAME = "Import";
        private const string WINDOW_HEADING_KEY = "SCRIPT_ASSET_WINDOW_HEADING";

        /// <summary>
        /// Static state shared by every call. Opening a second window replaces the reference to the
        /// first.
        /// </summary>
        private static VisualElement m_Window;
        private static VisualElement m_Parent;

        public static void CreateWindow(IReferenceProvider referenceProvider)
        {
            IUIElementFactory elementFactory = referenceProvider.ElementFactory;

            m_Parent = referenceProvider.HUD_UIRoot.Q(PARENT_NAME);
            // Returns silently and leaves m_Window unchanged when the HUD parent is missing.
            if (m_Parent == null) return;
            m_Window = elementFactory.CreateWindow(m_Parent, WindowStyles.StyleSection | WindowStyles.AlignCenter, "CreateOrImportScriptAssetPanel", true);

            CreateUpperArea(referenceProvider, elementFactory, m_Window);

            VisualElement sectionsContainer = elementFactory.CreateContainer(m_Window, ContainerStyles.StyleHorizontal | ContainerStyles.StyleSpacing | ContainerStyles.MarginAll | ContainerStyles.AlignVertical, "", "");

            // CreateButton wraps each action so the window closes right after the popup opens.
            CreateButton(referenceProvider, elementFactory, sectionsContainer, CREATE_LABEL_KEY, CREATE_LABEL_SUBCAPTION, CREATE_ICON_NAME, 
                () => OpenCreateScriptFolderPopup(referenceProvider));
            CreateButton(referenceProvider, elementFactory, sectionsContainer, IMPORT_LABEL_KEY, IMPORT_LABEL_SUBCAPTION, IMPORT_ICON_NAME,
                () => OpenImportScriptAssetPopup(referenceProvider));
        }

        private static void OpenCreateScriptFolderPopup(IReferenceProvider referenceProvider)
        {
            IUIElementFactory elementFactory = referenceProvider.ElementFactory;
            IPopupSystem popupSystem = referenceProvider.PopupSystem;
            // The label and the later lookup by name must use the same string, or the button can
            // no longer be enabled or disabled.
            string buttonName = CREATE_ICON_NAME;
            PopupButton createButton = new PopupButton() { label = buttonName, type = PopupButtonType.Ok };
            PopupButton[] popupButtons = new PopupButton[2] { createButton, new PopupButton() { label = "Cancel" } };
            VisualElement popupContent = popupSystem.ShowEmptyPopup("Create Script Asset", popupButtons);

            TextField scriptAssetNameTextField = CreateScriptAssetNameTextField(referenceProvider, elementFactory, popupContent, buttonName);
            // The name is read when Create is clicked. The button's enabled state only changes
            // after the field's value has changed at least once.
            createButton.onClick += () => CreateScriptAsset(referenceProvider, scriptAssetNameTextField.value);
        }

        private static void CreateScriptAsset(IReferenceProvider referenceProvider, string name)
        {
            ScriptCreator.Create(referenceProvider, name);
        }

        private static void OpenImportScriptAssetPopup(IReferenceProvider referenceProvider)
        {
            IUIElementFactory elementFactory = referenceProvider.ElementFactory;
            IPopupSystem popupSystem = referenceProvider.PopupSystem;
            PopupButton importButton = new PopupButton() { label = IMPORT_ICON_NAME, type = PopupButtonType.Ok };
            PopupButton[] popupButtons = new PopupButton[2] { importButton, new PopupButton() { label = "Cancel" } };
            VisualElement popupContent = popupSystem.ShowEmptyPopup("Import Script Asset", popupButtons);

            IUIPathsElement pathsElement = elementFactory.CreateSetFolderPathGUI(popupContent, "Select Scripts Folder", TextFieldStyles.TitleCenter, "", "...");
            importButton.onClick += () => ImportScriptAsset(referenceProvider, pathsElement.Paths);
        }

        private static void ImportScriptAsset(IReferenceProvider referenceProvider, List<string> paths)
        {
            // A null or empty selection shows an error popup and imports nothing.
            if(paths == null || paths.Count == 0)
            {
                referenceProvider.PopupSystem.ShowErrorPopup("Can't import without a selected folder!");
                return;
            }

            // Only the first selected folder is used, and any others are ignored.
            string path = paths[0];
            ScriptCreator.Import(referenceProvider, path);
        }

        private static void CreateUpperArea(IReferenceProvider referenceProvider, IUIElementFactory elementFactory, VisualElement window)
        {
            VisualElement upperArea = elementFactory.CreateContainer(window, ContainerStyles.StyleHorizontal, "", "");
            // SpaceBetween keeps the heading on the left and pushes the close button to the right
            // edge.
            upperArea.style.justifyContent = Justify.SpaceBetween;
            upperArea.style.marginLeft = 10;

            elementFactory.CreateLabelLocalized(upperArea, WINDOW_HEADING_KEY, LabelStyles.PopupTitle);
            Button closeButton = elementFactory.CreateButton(upperArea, "", ButtonStyles.TransparentBackground | ButtonStyles.RoundButton, "", "", referenceProvider.IconProvider.GetIconByName("Close2"), null, "");
            closeButton.clicked += CloseWindow;
        }

        private static void CreateButton(IReferenceProvider referenceProvider, IUIElementFactory elementFactory, VisualElement parent,
            string labelKey, string subcaption, string iconName, Action onClick)
        {
            ButtonStyles buttonStyles = ButtonStyles.StyleBackgroundDynamic | ButtonStyles.RoundButton | ButtonStyles.HighlightButtonOnMouseOver | ButtonStyles.StyleMiddleCenter | ButtonStyles.StyleVertical;
            Button currentButton = elementFactory.CreateButtonLocalized(parent, labelKey, buttonStyles, "", "",
                referenceProvider.IconProvider.GetIconByName(iconName), null, subcaption);
            // The action runs before CloseWindow, so its popup is already shown when the window is
            // removed.
            currentButton.clicked += () =>
            {
                onClick?.Invoke();
                CloseWindow();
            };
        }

        private static void CloseWindow()
        {
            if (m_Window != null && m_Parent != null)
            {
                // Removes the element that wraps m_Window, not m_Window itself, from the HUD
                // parent.
                VisualElement popupWindow = m_Window.parent;
                if (popupWindow != null) m_Parent.Remove(popupWindow);
            }
            // Cleared in every case, so a second call finds no window and does nothing. m_Parent
            // is kept.
            m_Window = null;
        }

        private static TextField CreateScriptAssetNameTextField(IReferenceProvider referenceProvider, IUIElementFactory elementFactory, VisualElement popupContent, string buttonName)
        {
            VisualElement container = elementFactory.CreateContainer(popupContent, ContainerStyles.StyleVertical | ContainerStyles.StyleSpacing);
            container.style.width = 400;
            TextField scriptAssetNameTextField = elementFactory.CreateTextField(container, "Script Asset Name", TextFieldStyles.PlaceholderText | TextFieldStyles.TitleCenter);
            scriptAssetNameTextField.RegisterValueChangedCallback((evt) =>
            {
                // The typed name is checked as a folder name. For example, an entry the validator
                // rejects disables the Create button until it is corrected.
                bool isEnabled = Validator.IsValidFolderName(evt.newValue);
                SetButtonEnabled(referenceProvider, buttonName, isEnabled);
            });
            return scriptAssetNameTextField;
        }

        private static void SetButtonEnabled(IReferenceProvider referenceProvider, string buttonName, bool isEnabled)
        {
            // Finds the popup's button by its label, here CREATE_ICON_NAME.
            Button button = referenceProvider.PopupSystem.GetButton(buttonName);
            button.SetEnabled(isEnabled);
        }
    }
}
