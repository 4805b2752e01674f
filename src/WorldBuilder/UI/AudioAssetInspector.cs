/*
 * Inspects loaded audio assets. The clip goes onto a managed audio source, and a play/pause
 * control becomes the first page, followed by the asset's thumbnails. The clip length in the label
 * is read from an AudioPreview. That preview is refreshed with the source's clip, and the label is
 * rebuilt, once the asset inspector reports that the source has a clip. Paging forward or closing
 * the window stops playback and resets the button icon. Closing also deregisters the source from
 * the audio manager.
 */
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core;

namespace WorldBuilder.UI
{
    public class AudioAssetInspector : AssetInspectorBase
    {
        private const string PREVIEW_STYLE_NAME = "asset-inspector-preview";
        private const string AUDIO_PLAYER_PREVIEW_STYLE_NAME = "asset-inspector-preview-audio-player";

        private ManagedAudioSource m_Source;

        private Button m_PlayButton;
        private PlayButtonStates m_PlayButtonState;

        public AudioAssetInspector(
            Plugins.ReferenceProvider referenceProvider,
            UIAssetDataProvider assetDataProvider,
            UIAssetInspector assetInspector,
            UnityEngine.Video.VideoPlayer videoPlayer,
            AudioSource audioSource)
            : base(referenceProvider, assetDataProvider, assetInspector, videoPlayer)
        {
            m_Source = new ManagedAudioSource(AudioManager.Instance, audioSource);
        }

        public override void Show(AssetManagment.Asset asset)
        {
            // Assets that are not loaded show nothing, not even the window.
            if (!asset.IsLoaded)
            {
                return;
            }

            if (m_InspectorWindow == null)
            {
                m_InspectorWindow = CreateInspectorWindow(asset.MetaData.Name);
            }

            RemoveContentAndDataLabel();

            // Built from the source's clip before ShowAudioPlayer sets the new one on the next
            // line. The length therefore reflects the previous clip, or 0:00 if there was none,
            // until UpdatePreviewClipAndContentData replaces it.
            m_Preview = new AudioPreview(m_Source.Source.clip);
            // The player is first inserted at index 0 of the window. As the first Content,
            // CreateContentElement then adds it into the row, which moves it there. A null result
            // means the object is not an AudioClip, and the base view is used instead.
            m_PreviewElement = ShowAudioPlayer(m_ReferenceProvider, m_InspectorWindow, m_Source, asset);
            if (m_PreviewElement == null)
            {
                base.Show(asset);
                return;
            }

            // Replaces the list rather than appending to it, so each Show starts with the player
            // as page 0 and the thumbnails after it.
            m_Contents = new System.Collections.Generic.List<Content>()
            {
                new Content(m_PreviewElement),
            };

            AddThumbnailsToContents(asset);
            Content content = ShowContentAndDataLabel(asset);

            // The label is rebuilt later from the content that was shown, which is the player
            // page.
            m_AssetInspector.StartWaitUntilAudioPlayerHasClip(() =>
            {
                UpdatePreviewClipAndContentData(asset, content);
            });
        }

        /// <summary>
        /// Only page 0 can play and only this hook leaves it, so moving forward stops playback and
        /// restores the play icon.
        /// </summary>
        protected override void BeforeShowNextContent(Content content)
        {
            if (m_Source == null || m_Source.Source == null)
            {
                return;
            }

            if (m_Source.Source.isPlaying)
            {
                m_Source.Stop();
                SetPlayButtonState(PlayButtonStates.ShowPlaySymbol);
            }
        }

        protected override void OnInspectorClosed()
        {
            // Base runs first so the video player is disabled even when there is no audio source.
            base.OnInspectorClosed();

            if (m_Source == null || m_Source.Source == null)
            {
                return;
            }

            if (m_Source.Source.isPlaying)
            {
                m_Source.Stop();
                SetPlayButtonState(PlayButtonStates.ShowPlaySymbol);
            }

            AudioManager.Instance.DeregisterSource(m_Source);
        }

        /// <summary>
        /// Formats the length as minutes:seconds with the seconds zero-padded. A 125.7 s clip gives
        /// "Length: 2:05 min" followed by a blank line, and other pages use the base text.
        /// </summary>
        protected override string CreateContentData(Content content)
        {
            if (content.PreviewElement != null)
            {
                AudioPreview preview = m_Preview as AudioPreview;
                if (preview == null)
                {
                    return null;
                }

                string contentData = "";

                string minutes = preview.GetLengthMinutes().ToString();
                int sec = preview.GetLengthSeconds();

                string seconds;
                if (sec < 10)
                {
                    seconds = "0" + sec;
                }
                else
                {
                    seconds = sec.ToString();
                }

                contentData += "Length: \t\t" + minutes + ":" + seconds + " min";
                contentData += System.Environment.NewLine;

                return contentData += System.Environment.NewLine;
            }

            return base.CreateContentData(content);
        }

        /// <summary>
        /// Returns null, leaving the source untouched, when the asset object is not an AudioClip.
        /// Otherwise it puts the clip on the source without looping, creates the icon button inside
        /// the preview element, and makes a click pause or play depending on the source's
        /// isPlaying.
        /// </summary>
        private UnityEngine.UIElements.VisualElement ShowAudioPlayer(Plugins.ReferenceProvider referenceProvider, UnityEngine.UIElements.VisualElement inspectorWindow, ManagedAudioSource source, AssetManagment.Asset asset)
        {
            UnityEngine.AudioClip audioClip = asset.GetObject() as UnityEngine.AudioClip;
            if (audioClip == null)
            {
                return null;
            }

            source.Source.clip = audioClip;
            source.Source.playOnAwake = true;
            source.Source.loop = false;

            var audioPreview = new UnityEngine.UIElements.VisualElement
            {
                name = "audioPlayer"
            };

            audioPreview.style.alignItems = UnityEngine.UIElements.Align.Center;
            audioPreview.AddToClassList(PREVIEW_STYLE_NAME);
            audioPreview.AddToClassList(AUDIO_PLAYER_PREVIEW_STYLE_NAME);

            m_PlayButton = referenceProvider.ElementFactory.CreateButton(audioPreview, "", ButtonStyles.ContentOnly, "playButton", "Play", referenceProvider.IconProvider.GetIconByName("Play"), null, "");
            inspectorWindow.Insert(0, audioPreview);

            m_PlayButton.clicked += () =>
            {
                if (source.Source.isPlaying)
                {
                    source.Pause();
                    SetPlayButtonState(PlayButtonStates.ShowPlaySymbol);
                }
                else
                {
                    source.Play();
                    SetPlayButtonState(PlayButtonStates.ShowPauseSymbol);
                }
            };

            // Puts back the play icon whenever the managed source reports that it stopped.
            source.RegisterOnStoppedCallback(() =>
            {
                SetPlayButtonState(PlayButtonStates.ShowPlaySymbol);
            });

            return audioPreview;
        }

        /// <summary>
        /// Swaps the button's background icon. It does nothing before a player has been built.
        /// </summary>
        private void SetPlayButtonState(PlayButtonStates state)
        {
            if (m_PlayButton == null)
            {
                return;
            }

            if (state == PlayButtonStates.ShowPlaySymbol)
            {
                m_PlayButton.style.backgroundImage = m_ReferenceProvider.IconProvider.GetIconByName("Play");
            }
            else if (state == PlayButtonStates.ShowPauseSymbol)
            {
                m_PlayButton.style.backgroundImage = m_ReferenceProvider.IconProvider.GetIconByName("Pause");
            }

            m_PlayButtonState = state;
        }

        /// <summary>
        /// Points the preview at the source's current clip so the length is right. It then replaces
        /// the label with one computed from the given content.
        /// </summary>
        private void UpdatePreviewClipAndContentData(AssetManagment.Asset asset, Content content)
        {
            AudioPreview audioPreview = m_Preview as AudioPreview;
            if (audioPreview == null)
            {
                return;
            }

            audioPreview.SetClip(m_Source.Source.clip);

            m_DataLabelElement?.RemoveFromHierarchy();
            m_DataLabelElement = CreateDataLabelElement(asset, CreateContentData(content));
            m_InspectorWindow?.Add(m_DataLabelElement);
        }

        private enum PlayButtonStates
        {
            ShowPlaySymbol,
            ShowPauseSymbol,
        }
    }
}
