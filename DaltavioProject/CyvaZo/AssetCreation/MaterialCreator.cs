/*
 * Adds a Create Material button to the asset manager menu and runs a popup that builds or edits a
 * URP Lit material. The left side shows a live render, and the right side holds name, color,
 * metallic, smoothness and texture controls. Each control writes into m_CurrentMaterial and then
 * refreshes the preview. When an existing asset is opened, its material is copied in once loaded,
 * and its texture Guid is read back from the stored file. Saving captures the preview as a
 * thumbnail, writes a metadata file and a JSON WBMaterial file, and raises the import event.
 */
using Daltavio.Processes;

using CyvaZo.AssetCreation.Helper;
using CyvaZo.AssetManagment;
using CyvaZo.Scripts.Serialization;

using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UIElements;

using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;
using WorldBuilder.UI;

namespace CyvaZo.AssetCreation
{
    public class MaterialCreator : PluginBase, ILocalization
    {
        #region vars
        public override PluginFeatureFlags Features => PluginFeatureFlags.AssetCreation_MaterialCreation;

        private const int PREVIEW_WIDTH = 300;
        private const int PREVIEW_HEIGHT = 300;

        private MaterialCreatorPreview m_Preview = null;
        private Material m_CurrentMaterial = null;
        private float m_CurrentMetallicity;
        private float m_CurrentSmoothness;

        private Slider m_SliderMetallicity = null;
        private Slider m_SliderSmoothness = null;

        /// <summary>
        /// Surface type last applied to the material, so ChangeColor only calls SetSurfaceType on a
        /// real opaque/transparent switch. It is also saved into the WBMaterial.
        /// </summary>
        private MaterialHelper.SurfaceType m_CurrentSurfaceType = MaterialHelper.SurfaceType.Opaque;

        private PopupButton m_AddButton = null;

        private TextField m_NameTextField = null;

        private IUIColorField m_ColorField = null;

        private IUIAssetSelectionDropdownField m_TextureSelection = null;

        private VisualElement m_PreviewElement = null;

        /// <summary>
        /// Guid of the chosen texture asset, or Guid.Empty when none is chosen. It is stored in the
        /// saved WBMaterial, and it is how an edited material gets its texture selection back.
        /// </summary>
        private Guid m_CurrentTextureGuid = Guid.Empty;

        public string LocalizationFolderName => "Localization Material Creator";
        #endregion vars

        #region setup
        public override void CreateSetupProcess()
        {
            base.CreateSetupProcess();
            // Subscribing to the rebuild event, rather than building the button once, recreates
            // the button each time the asset manager rebuilds its UI.
            ReferenceProvider.AssetManagerController.OnRebuildUI += CreateButton;
        }

        public void CreateButton()
        {
            var materialCreatorButton = ReferenceProvider.ElementFactory.CreateButton(ReferenceProvider.AssetManagerController.MenuContainer, "Create Material", ButtonStyles.Icon);
            materialCreatorButton.name = "MaterialCreatorButton";
            materialCreatorButton.style.marginRight = 10;
            materialCreatorButton.style.marginLeft = 10;
            // The lambda is needed because OpenMaterialCreatorPanel takes an optional parameter,
            // and a method group with a parameter cannot bind to the parameterless clicked
            // handler.
            materialCreatorButton.clicked += () => OpenMaterialCreatorPanel();
            materialCreatorButton.tooltip = "#OPEN_MATERIAL_CREATOR";
        }
        #endregion setup

        #region popup
        /// <summary>
        /// Each call starts from fresh state: a new preview, a new Lit material, an opaque surface
        /// and no texture. The order matters. The material must exist before ShowColorField reads
        /// its color, and the preview before the slider setup calls OnValuesChanged. Both sliders
        /// must exist before RegisterSliderCallbacks and SetCurrentMaterial use them.
        /// </summary>
        public void OpenMaterialCreatorPanel(Asset asset = null)
        {
            IUIElementFactory elementFactory = ReferenceProvider.ElementFactory;
            IPopupSystem popupSystem = ReferenceProvider.PopupSystem;

            m_Preview = new MaterialCreatorPreview();
            m_Preview.Setup(PREVIEW_WIDTH, PREVIEW_HEIGHT);
            m_CurrentMaterial = NewMaterial();
            m_CurrentSurfaceType = MaterialHelper.SurfaceType.Opaque;
            m_CurrentTextureGuid = Guid.Empty;
            var popup = popupSystem.ShowEmptyPopup("Create Material", CreatePopupButtons(asset));
            popup.name = "MaterialCreator";
            popup.style.alignItems = Align.Stretch;

            elementFactory.CreateHelpButton(popup.parent, "world-builder-material-creator", HelpButtonStyles.OneLevelUp);

            var mainContainer = elementFactory.CreateContainer(popup, ContainerStyles.Horizontal);

            elementFactory.CreateSpaceVertical(popup, 10);

            var leftContainer = elementFactory.CreateContainer(mainContainer, ContainerStyles.Vertical);
            leftContainer.style.minWidth = 337.5f;
            leftContainer.style.alignContent = Align.Center;

            elementFactory.CreateSeperatorVertical(mainContainer);

            var rightContainer = elementFactory.CreateContainer(mainContainer, ContainerStyles.VerticalContent);
            rightContainer.style.minWidth = 350;

            m_PreviewElement = ShowPreview(leftContainer, m_Preview);

            elementFactory.CreateLabel(rightContainer, "Name", LabelStyles.LabelHeader);
            m_NameTextField = elementFactory.CreateTextField(rightContainer, "", TextFieldStyles.PopupTextField);
            m_NameTextField.RegisterValueChangedCallback((evt) => OnValuesChanged());


            elementFactory.CreateLabel(rightContainer, "Choose Color", LabelStyles.LabelHeader);
            ShowColorField(rightContainer);

            elementFactory.CreateSpaceVertical(rightContainer, 5);

            elementFactory.CreateLabel(rightContainer, "Change Metallicity", LabelStyles.LabelHeader);
            ShowMetallicitySlider(rightContainer, asset);

            elementFactory.CreateSpaceVertical(rightContainer, 5);

            elementFactory.CreateLabel(rightContainer, "Change Smoothness", LabelStyles.LabelHeader);
            ShowSmoothnessSlider(rightContainer, asset);

            elementFactory.CreateSpaceVertical(rightContainer, 5);

            elementFactory.CreateLabel(rightContainer, "Set Texture", LabelStyles.LabelHeader);
            // valueNullable allows the empty "- No Texture -" entry, and SetTexture treats a null
            // asset as removing the texture.
            m_TextureSelection = elementFactory.CreateAssetSelectionDropdownField(rightContainer, WorldBuilder.AssetManagment.AssetTypes.ImageAssetTypes,
                selectionChangedCallback: SetTexture, valueNullable: true, emptyStringPlaceholder: "- No Texture -");

            elementFactory.CreateSpaceVertical(rightContainer, 10);

            RegisterSliderCallbacks();

            // When editing, the controls are filled from the asset. If it is not loaded yet,
            // SetCurrentMaterial runs from the loaded event and then unsubscribes itself.
            if (asset != null)
            {
                if (asset.IsLoaded)
                {
                    SetCurrentMaterial(asset);
                }
                else
                {
                    asset.OnAssetLoaded += SetCurrentMaterial;
                    asset.Load();
                }
            }
        }
        /// <summary>
        /// Works on a copy of the asset's material, so the stored asset only changes through
        /// SaveChanges. The sliders and color are set without notification, so filling them does
        /// not write back through the change handlers.
        /// </summary>
        private void SetCurrentMaterial(Asset asset)
        {
            m_CurrentMaterial = new Material(asset.GetObject() as Material);
            // _Surface is read as a float split at 0.5: a value of 1 gives Transparent and a value
            // of 0 gives Opaque.
            m_CurrentSurfaceType = m_CurrentMaterial.GetFloat("_Surface") > 0.5f ? MaterialHelper.SurfaceType.Transparent : MaterialHelper.SurfaceType.Opaque;
            m_NameTextField.value = asset.MetaData.Name;
            m_SliderMetallicity.SetValueWithoutNotify(m_CurrentMaterial.GetFloat("_Metallic"));
            m_SliderSmoothness.SetValueWithoutNotify(m_CurrentMaterial.GetFloat("_Smoothness"));
            m_ColorField.ChangeColor(m_CurrentMaterial.color);
            m_Preview.UpdateMaterial(m_CurrentMaterial);
            // Texture
            GetWBMaterialFromWBBFileProcess getWBMaterialProcess = new GetWBMaterialFromWBBFileProcess(ReferenceProvider, asset);
            // The texture Guid is not part of the Unity material, so it is read from the saved
            // JSON in a separate process. The dropdown is set only when a non-empty Guid string
            // comes back.
            getWBMaterialProcess.onFinished += (Process.ProcessStatus status) =>
            {
                if (status == Process.ProcessStatus.FinishedSuccess)
                {
                    string textureAssetGuidString = getWBMaterialProcess.WBMaterial.TextureAssetGuidAsString;
                    if (!string.IsNullOrEmpty(textureAssetGuidString))
                    {
                        m_CurrentTextureGuid = Guid.Parse(textureAssetGuidString);
                        m_TextureSelection.SetValueWithoutNotify(m_CurrentTextureGuid);
                    }
                }
                else
                {
                    Debug.LogError("Failed to obtain WBMaterial from WBB File");
                }
            };
            getWBMaterialProcess.Start();

            // Removing a handler that was never added does nothing, so this line serves both the
            // already-loaded path and the loaded-event path. It stops later load events of this
            // asset from calling back in.
            asset.OnAssetLoaded -= SetCurrentMaterial;
        }
        private PopupButton[] CreatePopupButtons(Asset asset = null)
        {
            m_AddButton = new PopupButton
            {
                type = PopupButtonType.Add,
                label = "Add"
            };

            // Add always saves under a fresh Guid, so in edit mode it creates a copy instead of
            // replacing the original.
            m_AddButton.onClick += () =>
            {
                SaveMaterialToLocalAssets(Guid.NewGuid());
                // Saving must come before DestroyPreview, because CapturePreview reads the
                // preview's render texture for the thumbnail.
                m_Preview.DestroyPreview();
                m_ColorField.ResetColorPickerParent();
            };

            var saveButton = new PopupButton { label = "Save Changes" };
            saveButton.onClick += () =>
            {
                SaveChanges(asset);
                m_Preview.DestroyPreview();
                m_ColorField.ResetColorPickerParent();
            };

            var cancelButton = new PopupButton { label = "Close" };
            cancelButton.onClick += () =>
            {
                m_Preview.DestroyPreview();
                m_ColorField.ResetColorPickerParent();
            };

            // A new material gets Add and Close. Editing an existing asset also offers Save
            // Changes.
            if (asset == null)
            {
                PopupButton[] btns = new PopupButton[] { m_AddButton, cancelButton };
                return btns;
            }
            else
            {
                PopupButton[] btns = new PopupButton[] { m_AddButton, saveButton, cancelButton };
                return btns;
            }
        }
        /// <summary>
        /// Only user changes reach these handlers; values set with SetValueWithoutNotify while
        /// loading an asset do not.
        /// </summary>
        private void RegisterSliderCallbacks()
        {
            m_SliderMetallicity.RegisterValueChangedCallback((v) => OnMetallicitySliderChanged());
            m_SliderSmoothness.RegisterValueChangedCallback((v) => OnSmoothnessSliderChanged());
        }
        private VisualElement ShowPreview(VisualElement parent, MaterialCreatorPreview preview)
        {
            VisualElement previewElement = new VisualElement();
            previewElement.name = "previewElement";
            previewElement.style.width = preview.Width;
            previewElement.style.height = preview.Height;
            parent.Add(previewElement);
            // The preview's render texture becomes the element's background, so the element shows
            // whatever the preview renders, at the preview's size (300 by 300 here).
            Background background = new Background { renderTexture = preview.GetRenderTexture() };
            previewElement.style.backgroundImage = new StyleBackground(background);

            return previewElement;
        }
        private void ShowMetallicitySlider(VisualElement parent, Asset asset = null)
        {
            IUIElementFactory elementFactory = ReferenceProvider.ElementFactory;

            VisualElement metallikElement = elementFactory.CreateContainer(parent, ContainerStyles.Horizontal);

            m_SliderMetallicity = new Slider() { value = 0.5f, lowValue = 0f, highValue = 1f, direction = SliderDirection.Horizontal, name = "sliderMetallicity" };
            m_SliderMetallicity.style.flexGrow = 1;
            metallikElement.Add(m_SliderMetallicity);

            // For a new material, this pushes the slider's 0.5 default into _Metallic and redraws.
            // When editing, SetCurrentMaterial supplies the value instead.
            if (asset == null)
                OnMetallicitySliderChanged();
        }
        private void ShowColorField(VisualElement parent)
        {
            m_ColorField = ReferenceProvider.ElementFactory.CreateColorField(parent, m_CurrentMaterial.color, ChangeColor);

            m_ColorField.SetColorPickerWindowOffset(new UnityEngine.Vector2(-716f, -685f));
            // The color picker is hosted three levels above the given container. For the right
            // column, that is the parent of the main container.
            m_ColorField.SetColorPickerParent(parent.parent.parent);
        }
        private void ShowSmoothnessSlider(VisualElement parent, Asset asset = null)
        {
            IUIElementFactory elementFactory = ReferenceProvider.ElementFactory;

            VisualElement smoothnessElement = elementFactory.CreateContainer(parent, ContainerStyles.Horizontal);

            m_SliderSmoothness = new Slider() { value = 0.5f, lowValue = 0f, highValue = 1f, direction = SliderDirection.Horizontal, name = "sliderSmoothness" };
            m_SliderSmoothness.style.flexGrow = 1;
            smoothnessElement.Add(m_SliderSmoothness);

            // As with metallicity, a new material gets the 0.5 default written into _Smoothness
            // right away.
            if (asset == null)
                OnSmoothnessSliderChanged();
        }
        /// <summary>
        /// The null guard covers calls made before the slider is built. Otherwise it reads the
        /// slider, writes the value to the material and redraws.
        /// </summary>
        private void OnMetallicitySliderChanged()
        {
            if (m_SliderMetallicity == null)
                return;

            m_CurrentMetallicity = m_SliderMetallicity.value;
            ChangeMetallicity(m_CurrentMetallicity);
            OnValuesChanged();
        }
        private void OnSmoothnessSliderChanged()
        {
            if (m_SliderSmoothness == null)
                return;

            m_CurrentSmoothness = m_SliderSmoothness.value;
            ChangeSmoothness(m_CurrentSmoothness);
            OnValuesChanged();
        }
        /// <summary>
        /// Every edit ends here, and the preview re-renders the current material.
        /// </summary>
        private void OnValuesChanged()
        {
            m_Preview.UpdateMaterial(m_CurrentMaterial);
        }
        #endregion popup

        #region material
        private Material NewMaterial()
        {
            // The rest of this class reads and writes the _Metallic, _Smoothness and _Surface
            // properties of this shader.
            Material material = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            return material;
        }
        /// <summary>
        /// With a texture set, the texture's alpha has already decided the surface type, so a color
        /// change only redraws. Without a texture, alpha decides: alpha 0.5 on an opaque material
        /// switches it to transparent, and alpha back at exactly 1 switches it back. Any other
        /// combination leaves the surface unchanged.
        /// </summary>
        private void ChangeColor(Color color)
        {
            m_CurrentMaterial.color = color;

            if (m_CurrentMaterial.mainTexture != null)
            {
                OnValuesChanged();
            }
            else
            {
                if (m_CurrentMaterial.color.a < 1.0f && m_CurrentSurfaceType == MaterialHelper.SurfaceType.Opaque)
                {
                    MaterialHelper.SetSurfaceType(m_CurrentMaterial, MaterialHelper.SurfaceType.Transparent);
                    m_CurrentSurfaceType = MaterialHelper.SurfaceType.Transparent;
                }
                else if (m_CurrentMaterial.color.a == 1f && m_CurrentSurfaceType == MaterialHelper.SurfaceType.Transparent)
                {
                    MaterialHelper.SetSurfaceType(m_CurrentMaterial, MaterialHelper.SurfaceType.Opaque);
                    m_CurrentSurfaceType = MaterialHelper.SurfaceType.Opaque;
                }
                OnValuesChanged();
            }
        }
        /// <summary>
        /// A null asset clears the texture and its Guid. A loaded asset applies at once; otherwise
        /// the change waits for the asset's loaded event.
        /// </summary>
        private void SetTexture(Asset asset)
        {
            if (asset == null)
            {
                ChangeTexture(null, null);
                return;
            }

            if (asset.IsLoaded)
            {
                OnTextureAssetLoadedChangeTexture(asset);
                return;
            }

            asset.OnAssetLoaded += OnTextureAssetLoadedChangeTexture;
            asset.Load();
        }

        private void OnTextureAssetLoadedChangeTexture(Asset asset)
        {
            // Unsubscribing first makes this handler run once per load request.
            asset.OnAssetLoaded -= OnTextureAssetLoadedChangeTexture;

            Texture2D texture = asset.GetObject() as Texture2D;

            // Image assets can hold either a Texture2D or a TextureFrame; for a frame, its Texture
            // is used.
            if (texture == null)
            {
                TextureFrame textureFrame = asset.GetObject() as TextureFrame;
                texture = textureFrame.Texture;
            }

            ChangeTexture(texture, asset);
        }

        /// <summary>
        /// With a texture, the surface type follows its pixels: any alpha below 1, or an unreadable
        /// texture, makes the material transparent. Clearing the texture keeps the current surface
        /// type. The Guid is taken from the asset so it can be saved.
        /// </summary>
        private void ChangeTexture(Texture2D texture, Asset asset = null)
        {
            m_CurrentMaterial.mainTexture = texture;

            if (texture != null)
            {
                if (HasTransparency(texture))
                {
                    MaterialHelper.SetSurfaceType(m_CurrentMaterial, MaterialHelper.SurfaceType.Transparent);
                    m_CurrentSurfaceType = MaterialHelper.SurfaceType.Transparent;
                }
                else
                {
                    MaterialHelper.SetSurfaceType(m_CurrentMaterial, MaterialHelper.SurfaceType.Opaque);
                    m_CurrentSurfaceType = MaterialHelper.SurfaceType.Opaque;
                }
            }
            if (asset != null)
                m_CurrentTextureGuid = asset.MetaData.Id;
            else
                m_CurrentTextureGuid = Guid.Empty;
        }
        private void ChangeMetallicity(float value)
        {
            // Only values from 0 to 1 inclusive are written. For example, 1.2 logs a warning and
            // leaves _Metallic unchanged. The slider's range already keeps values inside these
            // bounds.
            if (value < 0f || value > 1f)
            {
                Debug.LogWarning("Couldn't assign out of range metallicity value");
                return;
            }
            m_CurrentMaterial.SetFloat("_Metallic", value);
        }
        private void ChangeSmoothness(float value)
        {
            // Same rule as metallicity: a value outside 0 to 1 leaves _Smoothness unchanged.
            if (value < 0f || value > 1f)
            {
                Debug.LogWarning("Couldn't assign out of range smoothness value");
                return;
            }
            m_CurrentMaterial.SetFloat("_Smoothness", value);
        }
        #endregion material

        #region save
        /// <summary>
        /// Writes two files under the project's Local folder. The metadata file carries the id,
        /// type, name, description and a thumbnail captured from the preview. The asset file holds
        /// the material as JSON. An empty name becomes "Unnamed Material". That name is also the
        /// entry name used when the data is read back.
        /// </summary>
        private void SaveMaterialToLocalAssets(Guid id)
        {
            string name = m_NameTextField.value;

            List<Thumbnail> thumbnails = new List<Thumbnail>();
            thumbnails.Add(new Thumbnail(Thumbnail.ThumbnailType.IMAGE, CapturePreview()));

            AssetMetaData assetMetaData = new AssetMetaData();

            if (string.IsNullOrEmpty(name))
                name = "Unnamed Material";

            assetMetaData.ChangeValues(id, AssetTypes.Material, name, "Material Built with Material Creator", null, thumbnails, null);

            string metaPath = AssetMetaFileHandler.GenerateAssetMetaFilePath(ReferenceProvider.Project, "Local", assetMetaData);
            AssetMetaFileHandler.Save(metaPath, assetMetaData);

            // WBMaterial bundles the material with the surface type and texture Guid, which this
            // class keeps outside the material.
            WBMaterial wbMaterial = new WBMaterial(m_CurrentMaterial, m_CurrentSurfaceType, m_CurrentTextureGuid);

            // TypeNameHandling.Auto adds type names only where the runtime type differs from the
            // declared one. The readers in this code deserialize with None and the same three
            // converters.
            string jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(wbMaterial, new Newtonsoft.Json.JsonSerializerSettings()
            {
                TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto,
                Converters = { new ColorConverter(), new MaterialConverter(), new WBMaterialConverter() }
            });

            byte[] data = AssetFileHandler.EncodeString(jsonData);
            string assetPath = AssetFileHandler.GenerateAssetFilePath(ReferenceProvider.Project, "Local", assetMetaData);

            AssetFileHandler.CreateWithBinary(assetPath, data, assetMetaData.Name);

            AssetManagment.UILocalAssetImporter.InvokeOnAssetImported(assetMetaData.Id);
        }
        /// <summary>
        /// Keeps the asset's Guid. The in-memory material receives the edited properties, the old
        /// asset is deleted, and a new one is saved under the same id.
        /// </summary>
        private void SaveChanges(Asset asset)
        {
            if (asset == null)
                return;

            (asset.GetObject() as Material)?.CopyPropertiesFromMaterial(m_CurrentMaterial);
            Guid id = asset.MetaData.Id;
            asset.Delete();
            SaveMaterialToLocalAssets(id);
        }
        /// <summary>
        /// ReadPixels copies from whichever render texture is active. So the preview's texture is
        /// made active for the read, and the previous one is restored afterwards. Returns null when
        /// the preview element was never built.
        /// </summary>
        private Texture2D CapturePreview()
        {
            if (m_PreviewElement == null)
                return null;

            var previousRT = RenderTexture.active;
            RenderTexture.active = m_Preview.GetRenderTexture();
            Texture2D texture = new Texture2D(RenderTexture.active.width, RenderTexture.active.height);
            Rect rect = new Rect(0, 0, texture.width, texture.height);
            texture.ReadPixels(rect, 0, 0);
            RenderTexture.active = previousRT;
            return texture;
        }
        /// <summary>
        /// Synchronous counterpart of GetWBMaterialFromWBBFileProcess that returns only the texture
        /// Guid. Guid.Parse throws if the stored string is null or not a valid Guid.
        /// </summary>
        private Guid GetTextureId(Asset asset)
        {
            string path = AssetFileHandler.GenerateAssetFilePath(ReferenceProvider.Project, "Local", asset.MetaData);
            byte[] data = AssetFileHandler.GetDataFromZipFile(path, asset.MetaData.Name);
            string dataString = AssetFileHandler.DecodeString(data);

            WBMaterial wbMaterial = Newtonsoft.Json.JsonConvert.DeserializeObject<WBMaterial>(dataString, new Newtonsoft.Json.JsonSerializerSettings()
            {
                TypeNameHandling = Newtonsoft.Json.TypeNameHandling.None,
                Converters = { new ColorConverter(), new MaterialConverter(), new WBMaterialConverter() }
            });

            return Guid.Parse(wbMaterial.TextureAssetGuidAsString);
        }
        #endregion save
        #region tests

        /// <summary>
        /// Unreadable textures count as transparent, because GetPixels cannot fetch their pixels.
        /// Otherwise the method returns true at the first pixel with alpha below 1. A fully opaque
        /// 256×256 image checks all 65,536 pixels and returns false.
        /// </summary>
        private bool HasTransparency(Texture2D texture)
        {
            if (!texture.isReadable)
                return true;

            Color[] pixels = texture.GetPixels();

            for (int i = 0; i < pixels.Length; i++)
            {
                if (pixels[i].a < 1.0f)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion tests
    }
}
