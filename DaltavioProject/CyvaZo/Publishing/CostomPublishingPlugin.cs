/*
 * Provides a publishing target that copies an export's files into a user-chosen folder and then
 * fills the domain and description placeholders in each VRML file there. Setup loads an embedded
 * icon asynchronously, so Icon is null until that load succeeds. Create and edit open a popup
 * whose Save button writes the name, description and domain fields into the target, then either
 * adds it to the project or saves the project's list. Publishing has two stages:
 * CreatePublishProcess returns an empty process whose completion opens a folder picker, and the
 * chosen path drives Publish, which copies, patches and opens the folder.
 */
using Daltavio.Processes;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core.Vrml;
using WorldBuilder.Plugins;
using WorldBuilder.UI;

namespace CyvaZo.Publishing
{
    public class CostomPublishingPlugin : PluginBase, IPublishing
    {
        #region Fields
        private string m_PluginName = "Custom Publishing";
        private Texture2D m_Icon = null;
        #endregion


        #region Base Members
        public override PluginFeatureFlags Features => PluginFeatureFlags.PublishingProviding;
        #endregion

        #region IPublishing Members
        public Type PublishingTargetType => typeof(CustomPublishingTarget);
        public string PluginName => m_PluginName;
        public Texture2D Icon => m_Icon;
        public bool IconIsColored => false;
        #endregion


        #region Base Functions
        public override void CreateSetupProcess()
        {
            base.CreateSetupProcess();
            LoadTextureFromDllProcess loadImageProcess = new LoadTextureFromDllProcess(Assembly, $"CyvaZo.EmbededFiles.Icon_Server.png");
            // If the load does not succeed, m_Icon is left null and Icon returns null.
            loadImageProcess.onFinished += (status) =>
            {
                if (status == Process.ProcessStatus.Successful)
                {
                    m_Icon = loadImageProcess.Result;
                }
            };
            loadImageProcess.Start();
        }
        #endregion


        #region IPublishing Functions
        //CREATE - EDIT
        public void OpenCreatePublishingTarget()
        {
            var target = new CustomPublishingTarget();
            var data = CreatePublishingTargetWindow(target, false);
        }

        public void OpenEditPublishingTarget(WorldBuilder.Publishing.PublishingTarget publishingTarget)
        {
            // Targets of any other type are ignored without a message.
            if (!(publishingTarget is CustomPublishingTarget target)) return;
            PublishingTargetPopupData<CustomPublishingTarget> data = CreatePublishingTargetWindow(target, true);
        }

        public Process CreatePublishProcess(WorldBuilder.Publishing.Export export, WorldBuilder.Publishing.PublishingTarget publishingTarget)
        {
            // Returns null instead of a process when there is no export or the target belongs to
            // another type.
            if (export == null) return null;

            if (!(publishingTarget is CustomPublishingTarget target)) return null;

            // The process carries no work of its own; its onFinished hook only opens the folder
            // picker, so the copying happens after the process has ended and is not covered by its
            // status or progress.
            var process = new Process(null, null);
            process.onFinished += (status) =>
            {
                ReferenceProvider.ElementFactory.OpenFolderPathPanel("Publishing Path", null, (path) =>
                {
                    // A cancelled picker or empty path skips publishing entirely.
                    if (!string.IsNullOrEmpty(path)) Publish(path, export, target);
                });
            };
            return process;
        }
        #endregion


        #region Private Functions

        //CREATE - EDIT
        private PublishingTargetPopupData<T> CreatePublishingTargetWindow<T>(T target, bool isEdit) where T : WorldBuilder.Publishing.PublishingTarget
        {
            WorldBuilder.Plugins.UI.IUIElementFactory elementFactory = ReferenceProvider.ElementFactory;

            // OnSave is invoked on Save only if a caller has set it on the returned object before
            // the click.
            PublishingTargetPopupData<T> data = new PublishingTargetPopupData<T>();
            PopupButton saveButton = new PopupButton() { label = "Save", type = PopupButtonType.Critical };
            PopupButton[] buttons = new PopupButton[] { saveButton, new PopupButton() { label = "Cancel" } };

            VisualElement popup = ReferenceProvider.PopupSystem.ShowEmptyPopup(isEdit ? "Edit Publishing Target" : "Create Publishing Target", buttons, "");

            VisualElement globalOptions = elementFactory.CreateContainer(popup, WorldBuilder.UI.ContainerStyles.Cozy, "", "");
            // Index 1 puts the options container after the popup's first child rather than at the
            // end.
            popup.Insert(1, globalOptions);
            globalOptions.style.width = 400;

            TextField nameTextField = elementFactory.CreateTextField(globalOptions, "Name", TextFieldStyles.LabeledSecondary, "", "");
            nameTextField.value = target.Name;

            TextField descriptionTextField = elementFactory.CreateTextField(globalOptions, "Domain Description", TextFieldStyles.LabeledSecondary, "", "");
            descriptionTextField.value = target.Description;

            TextField domainTextField = elementFactory.CreateTextField(globalOptions, "Domain", TextFieldStyles.LabeledSecondary, "", "");
            domainTextField.value = target.Domain;

            saveButton.onClick = () =>
            {
                // Field values reach the target only on Save; Cancel leaves the target unchanged.
                target.ChangeBasic(nameTextField.value, descriptionTextField.value, domainTextField.value);
                data?.OnSave?.Invoke(target);

                // An edited target is already in the project's list and only needs persisting,
                // while a new one must be added.
                if (isEdit) ReferenceProvider.Project.SavePublishingTargetList();
                else ReferenceProvider.Project.AddPublishingTarget(target);
            };


            return data;
        }

        /////PUBLISH
        private void Publish(string publishingPath, WorldBuilder.Publishing.Export export, CustomPublishingTarget target)
        {
            if (!Directory.Exists(publishingPath)) Directory.CreateDirectory(publishingPath);

            // Only top-level files are copied, overwriting existing ones; the destination is built
            // by replacing the export path inside each file path, e.g. "C:/exp/world.vrml" with
            // publishing path "D:/pub" becomes "D:/pub/world.vrml".
            foreach (string file in Directory.GetFiles(export.ExportPath))
            {
                File.Copy(file, file.Replace(export.ExportPath, publishingPath), true);
            }

            // Any .vrml file already lying in the publishing folder is patched too, not just the
            // ones just copied.
            string[] vrmlFiles = Directory.GetFiles(publishingPath, "*.vrml", SearchOption.TopDirectoryOnly);
            foreach (string file in vrmlFiles) PatchVrml(file, target);

            Application.OpenURL(publishingPath);
        }

        private void PatchVrml(string path, CustomPublishingTarget target)
        {
            // Each file is read whole and rewritten in place with both placeholders filled from
            // the target.
            string content = File.ReadAllText(path);
            content = VrmlGenerator.InsertData(content, "%DOMAIN%", target.Domain);
            content = VrmlGenerator.InsertData(content, "%DESCRIPTION%", target.Description);

            File.WriteAllText(path, content);
        }
        #endregion


        #region Data
        /// <summary>
        /// Returned by the popup builder so a caller can hook OnSave.
        /// </summary>
        public class PublishingTargetPopupData<T> where T : WorldBuilder.Publishing.PublishingTarget
        {
            public VisualElement PopupContainer;
            public Action<T> OnSave;
        }
        #endregion
    }
}
