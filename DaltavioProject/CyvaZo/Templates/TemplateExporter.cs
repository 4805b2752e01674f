/*
 * Adds an "Export as Template" button to the export page each time that page rebuilds its UI, and
 * runs a template export from a popup. The popup prefills the name from the project, the
 * description from the project's description file, and the image from the project's thumbnail when
 * one exists. Clicking Export checks the inputs in order and shows an error popup for the first
 * failure; otherwise it starts an ExportTemplateProcess, shows it on the progress screen, and
 * reports success or failure when the process finishes.
 */
using CyvaZo.AssetManagment;
using CyvaZo.Templates.Helper;
using System.IO;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Plugins;
using WorldBuilder.UI;

namespace CyvaZo.Templates
{
    public class TemplateExporter : PluginBase, ILocalization
    {
        #region Consts & Readonly
        private const string PROJECT_THUMBNAIL_FILE_NAME = "thumbnail.png";
        #endregion


        #region Base Members
        public override PluginFeatureFlags Features => PluginFeatureFlags.ExportButtonPopupExtention;
        #endregion

        #region Interface Members
        public string LocalizationFolderName => "Localization Template Exporter";
        #endregion


        #region Base Functions
        public override void CreateSetupProcess()
        {
            base.CreateSetupProcess();
            // Hooking the rebuild event recreates the button every time the export page's buttons
            // are rebuilt.
            ReferenceProvider.ExportPageController.OnRebuildUI += CreateButton;
        }
        #endregion


        #region Private Functions
        private void CreateButton()
        {
            Button button = ReferenceProvider.ElementFactory.CreateButton(ReferenceProvider.ExportPageController.ExportButtonsContainer, "Export as Template", ButtonStyles.Secondary, "", "");
            button.name = "ExportTemplateButton";
            button.style.marginRight = 10;
            button.style.marginLeft = 10;
            button.clicked += OpenExportTemplatePopup;
        }

        private void OpenExportTemplatePopup()
        {
            WorldBuilder.Plugins.UI.IUIElementFactory elementFactory = ReferenceProvider.ElementFactory;
            IPopupSystem popupSystem = ReferenceProvider.PopupSystem;
            IProject project = ReferenceProvider.Project;

            PopupButton exportButton = new PopupButton() { type = PopupButtonType.Critical, label = "Export" };
            string popupTitle = ReferenceProvider.LocalizationSystem.Localize("#TEMPLATE_EXPORTER_POPUP_TITLE");
            // The second button is left with default fields, so it has no label.
            VisualElement popup = popupSystem.ShowEmptyPopup(popupTitle, new PopupButton[] { exportButton, new PopupButton() }, "");
            popup.style.alignItems = Align.Stretch;
            popup.style.width = 600;

            TextField nameTextField = elementFactory.CreateTextField(popup, "Name", TextFieldStyles.LabeledSecondary, "", "");
            // SetValueWithoutNotify fills the field without raising change events.
            nameTextField.SetValueWithoutNotify(project.Name);

            TextField descriptionTextField = CreateDescriptionTextField(elementFactory, popup);
            // The description is null when the project has no description file.
            descriptionTextField.SetValueWithoutNotify(GetCurrentProjectDescription());

            IUIPathsElement pathsElement = elementFactory.CreateSetFolderPathGUI(popup, "Export Path", TextFieldStyles.LabeledSecondary, "", "...");
            // The picker is limited to png files, matching the extension check made on export.
            elementFactory.CreateSetPathGUI(popup, "Image", UILocalAssetImportPanel.ExtentionLabelByAssetType(AssetTypes.Texture), new string[] { "png" }, out TextField imagePathTextField, TextFieldStyles.LabeledSecondary, "", "...");

            string projectImagePath = Path.Combine(project.Path, PROJECT_THUMBNAIL_FILE_NAME);
            if (File.Exists(projectImagePath)) imagePathTextField.SetValueWithoutNotify(projectImagePath);

            // Field values and the paths element are read when Export is clicked, so edits made
            // after the popup opens are used.
            exportButton.onClick += () => ExportTemplate(nameTextField.value, descriptionTextField.value, pathsElement, imagePathTextField.value);
        }

        private void ExportTemplate(string name, string description, IUIPathsElement pathsElement, string imagePath)
        {
            // Only the first selected path is used; a missing or blank first entry fails here.
            if (pathsElement.Paths == null || pathsElement.Paths.Count == 0 || string.IsNullOrEmpty(pathsElement.Paths[0]))
            {
                ReferenceProvider.PopupSystem.ShowErrorPopup("Couldn't export template because the provided export path is invalid or empty");
                return;
            }

            if (string.IsNullOrEmpty(name))
            {
                ReferenceProvider.PopupSystem.ShowErrorPopup("Couldn't export template because no name was provided");
                return;
            }

            string exportPath = pathsElement.Paths[0];
            // The folder must already exist; it is not created.
            if (!Directory.Exists(exportPath))
            {
                ReferenceProvider.PopupSystem.ShowErrorPopup("Couldn't export template because no export path was provided");
                return;
            }

            string templateFolderPath = Path.Combine(exportPath, name);
            // The process creates both a folder and a zip under this name, so either one existing
            // blocks the export.
            if (Directory.Exists(templateFolderPath) || File.Exists(templateFolderPath + ".zip"))
            {
                ReferenceProvider.PopupSystem.ShowErrorPopup("Couldn't export template because an export with same name already exists at the provided export path.");
                return;
            }

            // The extension check is case-sensitive, so "banner.PNG" is rejected; unlike the
            // process, this requires an image.
            if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath) || Path.GetExtension(imagePath) != ".png")
            {
                ReferenceProvider.PopupSystem.ShowErrorPopup("Couldn't export template because image path is either empty, invalid or not a png file.");
                return;
            }

            ExportTemplateProcess process = new ExportTemplateProcess(ReferenceProvider, name, description, exportPath, imagePath);
            process.onFinished += (status) =>
            {
                if (status == Daltavio.Processes.Process.ProcessStatus.Successful)
                {
                    ReferenceProvider.PopupSystem.ShowOkPopup("Export Template", $"Successfully exported template {name} to {exportPath}.");
                }
                else
                {
                    ReferenceProvider.PopupSystem.ShowErrorPopup($" Template export of {name} to {exportPath} failed.");
                }
            };
            process.Start();

            // The progress screen tracks the process that was just started.
            ReferenceProvider.ProgressScreen.Show(process);
        }

        /// <summary>
        /// Returns the project's description file text, or null when the file is absent.
        /// </summary>
        private string GetCurrentProjectDescription()
        {
            string descriptionFilePath = Path.Combine(ReferenceProvider.Project.Path, ProjectTemplateHelper.DESCRIPTION_FILENAME);
            if (File.Exists(descriptionFilePath)) return File.ReadAllText(descriptionFilePath);
            return null;
        }

        private TextField CreateDescriptionTextField(WorldBuilder.Plugins.UI.IUIElementFactory elementFactory, VisualElement popup)
        {
            TextField descriptionTextField = elementFactory.CreateTextField(popup, "Description", TextFieldStyles.LabeledSecondary, "", "");
            // Multiline lets the description hold line breaks.
            descriptionTextField.multiline = true;

            // This sets the whiteSpace style to Normal so that the word wrap works
            TextInputBaseField<string> descriptionTextInput = descriptionTextField.Q<TextInputBaseField<string>>();
            // Q returns null when no inner input is found, in which case wrapping is left as it
            // is.
            if (descriptionTextInput != null) descriptionTextInput.style.whiteSpace = WhiteSpace.Normal;

            return descriptionTextField;
        }
        #endregion
    }
}
