/*
 * Builds video tooltips. Each one gets its own VideoPlayer GameObject under the tooltip document.
 * The player uses the tooltip's Value as its URL and renders into a 400x225 RenderTexture that
 * backs the template's "Video" element. Each player is recorded with its tooltip element, so
 * TooltipSystem can dispose of it through OnTooltipDestroyed when that tooltip is removed or all
 * tooltips are cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Video;
using WorldBuilder.Core.Processes;

namespace WorldBuilder.Core.Tooltips
{
	[Serializable]
	public class VideoTooltipFactory
	{
		[SerializeField]
		private VisualTreeAsset m_TooltipTemplate;

		private const float BUFFER_ZONE_SIZE = 5f;
		private const float BOTTOM_OFFSET = 16f;
		private const string VIDEO_ELEMENT_NAME = "Video";

		private UIDocument m_TooltipDocument;
		private VisualElement m_Root;

		private List<RunningVideoData> m_RunningVideos = new List<RunningVideoData>();

		public void Setup(UIDocument tooltipDocument)
		{
			m_TooltipDocument = tooltipDocument;
			m_Root = tooltipDocument.rootVisualElement;
		}

		public void ShowTooltip(TooltipSystem.Tooltip tooltip)
		{
			VisualElement tooltipVE = m_TooltipTemplate.CloneTree().Children().First();

			RunningVideoData videoData = new RunningVideoData();
			videoData.Tooltip = tooltipVE;

			videoData.VideoPlayerGameObject = new GameObject("VideoPlayer Tooltip");
			videoData.VideoPlayerGameObject.transform.SetParent(m_TooltipDocument.transform);

			VideoPlayer videoPlayer = videoData.VideoPlayerGameObject.AddComponent<VideoPlayer>();

			videoPlayer.renderMode = VideoRenderMode.RenderTexture;
			// The third argument is the depth buffer bit count, and 400x225 is a 16:9 size.
			videoPlayer.targetTexture = new RenderTexture(400, 225, 32);
			videoPlayer.url = tooltip.Value;

			VisualElement video = tooltipVE.Q(VIDEO_ELEMENT_NAME);
			Background background = new Background() { renderTexture = videoPlayer.targetTexture };
			video.style.backgroundImage = new StyleBackground(background);


			m_Root.Add(tooltipVE);
			tooltipVE.RegisterCallback<GeometryChangedEvent>(SetPosition);

			m_RunningVideos.Add(videoData);
		}

		public void OnTooltipDestroyed(VisualElement tooltip)
		{
			// Null means every tooltip was cleared, so all players are destroyed.
			if (tooltip == null)
			{
				foreach (var data in m_RunningVideos)
				{
					DestroyVideo(data);
				}
				m_RunningVideos.Clear();
				return;
			}

			foreach (var data in m_RunningVideos)
			{
				if (data.Tooltip == tooltip)
				{
					DestroyVideo(data);
					// Returning right after Remove stops the foreach from going on over the
					// changed list, and only the first match is disposed.
					m_RunningVideos.Remove(data);
					return;
				}
			}
		}

		private void SetPosition(GeometryChangedEvent evt)
		{
			var tooltip = evt.target as VisualElement;
			// One-shot, as in the other factories, so the tooltip is placed only on its first
			// layout.
			tooltip.UnregisterCallback<GeometryChangedEvent>(SetPosition);

			Vector3 mousePos = Input.mousePosition;
			mousePos.y = Screen.height - mousePos.y;
			Vector2 position = RuntimePanelUtils.ScreenToPanel(m_Root.panel, mousePos);

			Vector2 offset = CalcWindowOffset(position, new Vector2(tooltip.resolvedStyle.width, tooltip.resolvedStyle.height));

			Vector2 newPos = position + offset;
			tooltip.style.translate = new StyleTranslate(new Translate(newPos.x, newPos.y));
		}

		private Vector2 CalcWindowOffset(Vector2 mousePosition, Vector2 tooltipSize)
		{
			Vector2 output = default;
			var resolution = m_TooltipDocument.panelSettings.referenceResolution;

			// With a 1280-wide reference and a 400x250 tooltip, gap is (875, 255). A cursor at x
			// 900 puts the tooltip to its left, and one at y 300 puts it above the cursor.
			Vector2 gap = new Vector2(resolution.x - tooltipSize.x - BUFFER_ZONE_SIZE, tooltipSize.y + BUFFER_ZONE_SIZE);
			if (mousePosition.x > gap.x)
			{
				output.x += -tooltipSize.x;
			}
			if (mousePosition.y > gap.y)
			{
				output.y += -tooltipSize.y;
			}
			else
			{
				output.y += BOTTOM_OFFSET;
			}

			return output;
		}

		private static void DestroyVideo(RunningVideoData data)
		{
			// Destroying the GameObject alone would leave the RenderTexture allocated, so the
			// texture is released and destroyed first.
			VideoPlayer videoPlayer = data.VideoPlayerGameObject != null ? data.VideoPlayerGameObject.GetComponent<VideoPlayer>() : null;
			if (videoPlayer != null && videoPlayer.targetTexture != null)
			{
				videoPlayer.targetTexture.Release();
				UnityEngine.Object.Destroy(videoPlayer.targetTexture);
			}
			UnityEngine.Object.Destroy(data.VideoPlayerGameObject);
		}

		private class RunningVideoData
		{
			public VisualElement Tooltip;
			public GameObject VideoPlayerGameObject;
		}
	}
}
