/*
 * Builds UI Toolkit rows that pair a text field with a browse button, which opens a
 * StandaloneFileBrowser file or folder dialog starting in ProjectManager.DefaultProjectsFolder and
 * writes the chosen path or paths into the field. The application-path variant also ties the field
 * to a settings key, so both typed edits and dialog picks are stored. The multi-path variants
 * return an IUIPathsElement. It holds the root container, the text field and a path list that each
 * dialog result clears and refills. Dialogs are asynchronous, so fields change only when their
 * callbacks run.
 */
using SFB;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core;

namespace WorldBuilder.UI
{
    public class UISetPathGUIFactory
    {
        /// <summary>
        /// Builds a path row backed by the settings system: the field starts with the string stored
        /// under parameterKey, and every later change is written back under the same key.
        /// </summary>
        public VisualElement CreateSetApplicationPathGUI(VisualElement parent, string label, string buttonLabel, WorldBuilder.Settings.ISettingsSystem settingsSystem, string parameterKey,
                                                         UIContainerFactory containerFactory, UITextFieldFactory textFieldFactory, UIButtonFactory buttonFactory, TextFieldStyles textFieldStyles, string name = "")
        {
            VisualElement container = containerFactory.CreateContainer(parent, ContainerStyles.Flat | ContainerStyles.Stretch, name);
            container.name = name;

            var textField = textFieldFactory.CreateTextField(container, label, textFieldStyles);
            textField.style.flexGrow = 1;
            // Setting the value without notification keeps this initial load from firing the
            // callback below and writing the value it just read straight back.
            textField.SetValueWithoutNotify(settingsSystem.ReadString(parameterKey));
            // Assigning textField.value from the dialog callback raises a change event as typing
            // does, so a picked path is persisted through this same callback.
            textField.RegisterValueChangedCallback(evt =>
            {
                settingsSystem.WriteString(parameterKey, evt.newValue);
            });

            var button = buttonFactory.CreateButton(container, buttonLabel);
            button.AddToClassList(SET_PATH_BUTTON_STYLE_NAME);
            button.clicked += () =>
            {
                // The dialog is filtered to the "exe" extension and allows a single selection
                // only.
                StandaloneFileBrowser.OpenFilePanelAsync(label, ProjectManager.DefaultProjectsFolder, "exe", false, paths =>
                {
                    // Only the first returned path is used; an empty result leaves the field and
                    // the stored setting unchanged.
                    if (paths.Length > 0) textField.value = paths[0];
                });
            };

            return container;
        }

        /// <summary>
        /// Unlike the settings variant, nothing is persisted; the caller receives the field through
        /// textField and reads or observes it itself.
        /// </summary>
        public VisualElement CreateSetPathGUI(VisualElement parent, string label, UIContainerFactory containerFactory, UITextFieldFactory textFieldFactory, UIButtonFactory buttonFactory,
                                              string extentionLabel, string[] extentions, out TextField textField, TextFieldStyles textFieldStyle = TextFieldStyles.Flat, string name = "", string buttonLabel = "...")
        {
            VisualElement container = containerFactory.CreateContainer(parent, ContainerStyles.Flat | ContainerStyles.Stretch, name);
            container.name = name;

            TextField pathText = textFieldFactory.CreateTextField(container, label, textFieldStyle);
            pathText.style.flexGrow = 1;
            pathText.AddToClassList(SET_PATH_TEXT_FIELD_STYLE_NAME);

            Button button = buttonFactory.CreateButton(container, buttonLabel);
            button.AddToClassList(SET_PATH_BUTTON_STYLE_NAME);
            button.clicked += () =>
            {
                // The filter stays null unless both a label and a non-empty extension list are
                // given; for example, "Images" with {"png","jpg"} yields one filter, while an
                // empty label yields none.
                ExtensionFilter[] filter = null;
                if (!string.IsNullOrEmpty(extentionLabel) && extentions != null && extentions.Length > 0)
                {
                    filter = new ExtensionFilter[1] { new ExtensionFilter(extentionLabel, extentions) };
                }

                // A single file is picked; an empty result leaves the current text in place.
                StandaloneFileBrowser.OpenFilePanelAsync(label, ProjectManager.DefaultProjectsFolder, filter, false, paths =>
                {
                    if (paths.Length > 0) pathText.value = paths[0];
                });

            };

            textField = pathText;
            return container;
        }

        /// <summary>
        /// Returns an IUIPathsElement wrapping the container, a multiline text field and the list
        /// of selected paths; multiSelect decides whether the dialog accepts several files.
        /// </summary>
        public IUIPathsElement CreateSetPathsGUI(VisualElement parent, string label, UIContainerFactory containerFactory, UITextFieldFactory textFieldFactory, UIButtonFactory buttonFactory, bool multiSelect, 
                                                 string extentionLabel, string[] extentions, TextFieldStyles textFieldStyle = TextFieldStyles.Flat, string name = "", string buttonLabel = "...") 
        {
            var container = containerFactory.CreateContainer(parent, ContainerStyles.Flat | ContainerStyles.Stretch, name);
            container.name = name;

            var textField = textFieldFactory.CreateTextField(container, label, textFieldStyle);
            textField.style.flexGrow = 1;
            textField.multiline = true;

            var button = buttonFactory.CreateButton(container, buttonLabel);
            button.AddToClassList(SET_PATH_BUTTON_STYLE_NAME);

            UIPathsElement result = new UIPathsElement();
            result.SetTextField(textField);
            // The dialog callback below only clears and refills this same list object and never
            // hands a new list to SetPaths.
            List<string> pathList = new List<string>();
            result.SetPaths(pathList);

            button.clicked += () =>
            {
                ExtensionFilter[] filter = null;
                if (!string.IsNullOrEmpty(extentionLabel) && extentions != null && extentions.Length > 0)
                {
                    filter = new ExtensionFilter[1] { new ExtensionFilter(extentionLabel, extentions) };
                }

                StandaloneFileBrowser.OpenFilePanelAsync(label, ProjectManager.DefaultProjectsFolder, filter, multiSelect, paths =>
                {
                    // Each dialog result replaces the previous selection; an empty result clears
                    // both the list and the text.
                    pathList.Clear();
                    string totalText = string.Empty;
                    for (int i = 0;i<paths.Length;i++)
                    {
                        var path = paths[i];
                        totalText += path;

                        // Newlines go only between entries: {"a","b","c"} becomes "a\nb\nc" with
                        // no trailing newline, and the list becomes [a, b, c].
                        if (i < (paths.Length - 1))
                        {
                            totalText += "\n";
                        }

                        pathList.Add(path);
                    }

                    textField.value = totalText;
                });

            };

            result.SetRoot(container);
            return result;
        }

        /// <summary>
        /// Same layout and result as CreateSetPathsGUI, but the button opens a folder dialog with
        /// single selection, so the list holds at most what that dialog returns.
        /// </summary>
        public IUIPathsElement CreateSetFolderPathGUI(VisualElement parent, string label, UIContainerFactory containerFactory, UITextFieldFactory textFieldFactory, UIButtonFactory buttonFactory,
                                                      TextFieldStyles textFieldStyle = TextFieldStyles.Flat, string name = "", string buttonLabel = "...")
        {
            var container = containerFactory.CreateContainer(parent, ContainerStyles.Flat | ContainerStyles.Stretch, name);
            container.name = name;

            var textField = textFieldFactory.CreateTextField(container, label, textFieldStyle);
            textField.style.flexGrow = 1;
            textField.multiline = true;

            var button = buttonFactory.CreateButton(container, buttonLabel);
            button.AddToClassList(SET_PATH_BUTTON_STYLE_NAME);

            UIPathsElement result = new UIPathsElement();
            result.SetTextField(textField);
            List<string> pathList = new List<string>();
            result.SetPaths(pathList);

            button.clicked += () =>
            {
                StandaloneFileBrowser.OpenFolderPanelAsync(label, ProjectManager.DefaultProjectsFolder, false, paths =>
                {
                    // The previous selection is discarded before the new folder paths are joined
                    // with newlines and added to the list.
                    pathList.Clear();
                    string totalText = string.Empty;
                    for (int i = 0;i<paths.Length;i++)
                    {
                        var path = paths[i];
                        totalText += path;

                        if (i < (paths.Length - 1))
                        {
                            totalText += "\n";
                        }

                        pathList.Add(path);
                    }

                    textField.value = totalText;
                });

            };

            // The root is set after the button is wired, so the returned element is complete when
            // the caller gets it.
            result.SetRoot(container);
            return result;
        }

        /// <summary>
        /// USS class names the stylesheets use to style the browse button and the path field.
        /// </summary>
        private const string SET_PATH_BUTTON_STYLE_NAME = "button-set-path";
        private const string SET_PATH_TEXT_FIELD_STYLE_NAME = "text-field-set-path";
    }
}
