/*
 * Builds image tooltips. It clones a template into the tooltip document's root, places it beside
 * the mouse once layout has sized it, and fills its "Image" element with a texture that
 * DownloadImageWebRequestProcess fetches from the tooltip's Value. Setup must run before
 * ShowTooltip, because the root and the panel settings used for placement both come from it.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core.Processes;

namespace WorldBuilder.Core.Tooltips
{
	[Serializable]
	public class ImageTooltipFactory
	{
		[SerializeField]
		private VisualTreeAsset m_TooltipTemplate;

		private const float BUFFER_ZONE_SIZE = 5f;
		private const float BOTTOM_OFFSET = 16f;
		private const string IMAGE_ELEMENT_NAME = "Image";

		private UIDocument m_TooltipDocument;
		private VisualElement m_Root;

		public void Setup(UIDocument tooltipDocument)
		{
			m_TooltipDocument = tooltipDocument;
			m_Root = tooltipDocument.rootVisualElement;
		}

		public void ShowTooltip(TooltipSystem.Tooltip tooltip)
		{
			VisualElement tooltipVE = m_TooltipTemplate.CloneTree().Children().First();

			m_Root.Add(tooltipVE);
			// Width and height are only known after the first layout pass, so placement waits for
			// GeometryChangedEvent.
			tooltipVE.RegisterCallback<GeometryChangedEvent>(SetPosition);

			DownloadImageWebRequestProcess process = new DownloadImageWebRequestProcess("Get tooltip image", tooltip.Value);
			process.onFinished += (status) =>
			{
				// If the download fails, the tooltip stays up without an image.
				if (status == Daltavio.Processes.Process.ProcessStatus.SUCCEEDED)
				{
					VisualElement image = tooltipVE.Q(IMAGE_ELEMENT_NAME);
					image.style.backgroundImage = new StyleBackground(process.ResultTexture);
				}
			};
			process.Start();
		}

		private void SetPosition(GeometryChangedEvent evt)
		{
			var tooltip = evt.target as VisualElement;
			// Unregistered at once so that later geometry changes do not move the tooltip again.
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

			// With a 1920-wide reference resolution and a 300x200 tooltip, gap is (1615, 205). A
			// cursor at x 1700 puts the tooltip to its left. A cursor at y 500 puts it above the
			// cursor, and y 100 puts it 16 below.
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
	}
}
