/*
 * Shows a window listing the skybox assets, meaning those the asset database finds for the Scene
 * type, as a horizontal selection strip with the location's current skybox preselected. The window
 * is rebuilt from scratch each time it is shown. Selecting an entry loads the asset in a
 * coroutine, sets its material as the scene skybox, updates environment lighting and stores the
 * asset id on the loaded location. Assets without thumbnails get a single-color thumbnail made
 * from their material and saved into their meta file; when that needed a load first, the window is
 * rebuilt once it finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;

namespace WorldBuilder.UI
{
    public class UISkyboxSelector : MonoBehaviour
    {
        [SerializeField] private UIDocument m_Document;

        [SerializeField] private ReferenceProvider m_ReferenceProvider;

        private const string PARENT_NAME = "LocationViewWorkSpace";
        private const string UPPER_AREA_STYLE_NAME = "skybox-selector-upper-area";
        private const string WINDOW_STYLE_NAME = "skybox-selector-window";

        private VisualElement m_Window;
        private bool m_IsShowing;

        public void ToggleVisibility()
        {
            if (m_IsShowing)
                Hide();
            else
                Show();
        }

        /// <summary>
        /// Does nothing before a window exists.
        /// </summary>
        public void Hide()
        {
            if (m_Window == null)
                return;

            m_Window.style.display = DisplayStyle.None;
            m_IsShowing = false;
        }

        private void Show()
        {
            // Each Show replaces the previous window with a freshly built one.
            CreateWindow();
            m_Window.style.display = DisplayStyle.Flex;
            m_IsShowing = true;
        }

        /// <summary>
        /// Used after a late thumbnail is made so it appears; this also makes the window visible if
        /// it was hidden.
        /// </summary>
        void RefreshWindow()
        {
            Show();
        }

        private void CreateWindow()
        {
            // Without a ReferenceProvider or the named parent area, no window is built.
            if (m_ReferenceProvider == null)
                return;

            var targetArea = m_Document.rootVisualElement.Q(PARENT_NAME);
            if (targetArea != null)
            {
                if (m_Window != null)
                    targetArea.Remove(m_Window);

                var factory = m_ReferenceProvider.ElementFactory;
                m_Window = factory.CreateWindow(targetArea, WindowStyles.Help, "SkyBoxSelector", false);
                m_Window.AddToClassList(WINDOW_STYLE_NAME);

                var header = factory.CreateContainer(m_Window);
                header.AddToClassList(UPPER_AREA_STYLE_NAME);
                factory.CreateHelpButton(header, "world-builder-skybox-settings");
                var modeSwitch = factory.CreateButton(header, "", ButtonStyles.Close, "", "", m_ReferenceProvider.IconProvider.GetIconByName("Close2")); 
                modeSwitch.clicked += Hide;

                var windowContent = factory.CreateContainer(m_Window, ContainerStyles.FillAndScroll);
                var scrollView = factory.CreateScrollView(windowContent, ScrollViewMode.Horizontal);
                scrollView.horizontalScrollerVisibility = ScrollerVisibility.AlwaysVisible;
                CreateSelection(scrollView);

                // The new window is hidden here, and Show makes it visible straight after
                // CreateWindow returns.
                Hide();
            }
        }

        private void CreateSelection(ScrollView scrollView)
        {
            var factory = m_ReferenceProvider.ElementFactory;

            var selectionGroup = factory.CreateSelectionGroup(true);
            var filter = new List<AssetTypes>() { AssetTypes.Scene};

            var skyBoxes = m_ReferenceProvider.AssetDatabase.Search(filter);

            // -1 selects no entry; it stays -1 when the location has no skybox id or the id
            // matches no listed asset.
            var currentSkyBoxIndex = -1;
            if (m_ReferenceProvider.LoadedLocation is WorldBuilder.Core.Location loc && !string.IsNullOrEmpty(loc.LocationData.SkyboxAssetId))
            {
                var skyBoxAssetGuid = new Guid(loc.LocationData.SkyboxAssetId);
                currentSkyBoxIndex = skyBoxes.FindIndex(x => x.MetaData.Id == skyBoxAssetGuid);
            }

            var assetDataProvider = (UIAssetDataProvider)m_ReferenceProvider.AssetDataProvider;

            for (int i = 0; i < skyBoxes.Count; i++)
            {
                var skybox = skyBoxes[i];
                // The entry is still created now with whatever thumbnail is available; a loaded
                // thumbnail shows after the rebuild.
                if(skybox.MetaData.Thumbnails == null)
                    LoadAndAddThumbnail(skybox);
                
                var selectionEntry = factory.CreateSelectionEntry(scrollView, assetDataProvider.GetThumbnailTexture(skybox), i == currentSkyBoxIndex, ButtonStyles.Default, skybox.MetaData.Name, "ACTIVE", selectionGroup);
                // skybox is declared inside the loop, so each entry's handler selects its own
                // asset.
                selectionEntry.OnSelect += (entry) => SelectSkybox(skybox);
            }
        }

        private void SelectSkybox(Asset skybox)
        {
            StartCoroutine(SetSkybox(skybox));
        }

        private void LoadAndAddThumbnail(Asset skybox)
        {
            if(skybox.IsLoaded == false)
            {   
                // Removing before adding keeps a single subscription when the window is rebuilt
                // while a load is still pending.
                skybox.OnAssetLoaded -= OnAssetLoaded;
                skybox.OnAssetLoaded += OnAssetLoaded;
                skybox.Load();            
            }
            else
            {
                AddSingleColorThumbnail(skybox);
            }
        }

        private void OnAssetLoaded(Asset skybox)
        {
            AddSingleColorThumbnail(skybox, RefreshWindow);
            skybox.OnAssetLoaded -= OnAssetLoaded;
        }

        /// <summary>
        /// Only runs when a thumbnail can be made from the asset's material. The meta file is
        /// deleted and rewritten with the new thumbnail, the database is marked dirty, and only
        /// then is the callback run.
        /// </summary>
        private void AddSingleColorThumbnail(Asset asset, Action callback = null)
        {
            var thumbnail = ThumbnailCreator.CreateSingleColorThumbnailFromMaterial(asset.GetObject() as Material);
            if(thumbnail != null)
            {
                asset.MetaData.AddThumbnail(thumbnail);

                var fileName = AssetMetaFileHandler.GenerateAssetMetaFilePath(m_ReferenceProvider.Project, m_ReferenceProvider.Project.AssetPath, asset.MetaData);
                
                if(File.Exists(fileName))
                    File.Delete(fileName);

                AssetMetaFileHandler.Save(fileName, asset.MetaData);
                
                m_ReferenceProvider.AssetDatabase.SetIsDirty(true);

                callback?.Invoke();
            }

        }

        /// <summary>
        /// Load is called even for loaded assets, and the coroutine waits until IsLoaded before
        /// reading the material. Assets whose object is not a Material change nothing.
        /// </summary>
        private IEnumerator SetSkybox(Asset skybox)
        {
            // Asset needs to be loaded, since it could be not visited/opened yet (and thus still unloaded).
            skybox.Load();
            // Wait until Asset is finished loading.
            yield return new WaitUntil(()=> { return skybox.IsLoaded; });

            var skyboxMat = skybox.GetObject() as Material;

            if (skyboxMat != null)
            {
                RenderSettings.skybox = skyboxMat;
                DynamicGI.UpdateEnvironment();
                ((WorldBuilder.Core.Location)m_ReferenceProvider.LoadedLocation).LocationData.SkyboxAssetId = skybox.MetaData.Id.ToString();
            }

        }

    }
}
