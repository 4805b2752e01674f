/*
 * Builds text tooltips from localization keys and turns "$(#key){text}" markers into clickable
 * rich-text links that report their key through the callback given to Setup. A tooltip is placed
 * beside the mouse on its first layout. Unless it is shown enlarged, ShowTooltip hands back,
 * through its ref argument, a coroutine that the caller must start. That coroutine follows the
 * mouse for three seconds, then enlarges and re-anchors the tooltip, using the direction that
 * CalcWindowOffset last stored in m_IsLastOpenDirectionDown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.UIElements.Experimental;
using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Tooltips
{
	[Serializable]
	public class TextTooltipFactory
	{
		[SerializeField]
		private ReferenceProvider m_ReferenceProvider;
		[SerializeField]
		private VisualTreeAsset m_TooltipTemplate;

		private const float BUFFER_ZONE_SIZE = 5f;
		private const float BOTTOM_OFFSET = 16f;

		private UIDocument m_TooltipDocument;
		private VisualElement m_Root;

		private bool m_IsLastOpenDirectionDown = false;
		private Action<string> m_OnShowTooltip;

		public void Setup(UIDocument tooltipDocument, Action<string> onShowTooltip)
		{
			m_TooltipDocument = tooltipDocument;
			m_Root = tooltipDocument.rootVisualElement;
			m_OnShowTooltip = onShowTooltip;
		}

		/// <summary>
		/// When showEnlarged is true, the enlarged class is applied at once and enlargedCoroutine
		/// keeps whatever value the caller passed in.
		/// </summary>
		public void ShowTooltip(string key, bool showEnlarged, ref IEnumerator enlargedCoroutine)
		{
			VisualElement tooltipVE = m_TooltipTemplate.CloneTree().Children().First();
			Label label = tooltipVE.Q<Label>();
			label.text = GetAndPrepareString(key);

			label.RegisterCallback<PointerUpLinkTagEvent>(HyperlinkOnPointerUp);
			label.RegisterCallback<PointerOverLinkTagEvent>(HyperlinkOnPointerOver);
			label.RegisterCallback<PointerOutLinkTagEvent>(HyperlinkOnPointerOut);

			m_Root.Add(tooltipVE);
			tooltipVE.RegisterCallback<GeometryChangedEvent>(SetPositionCollapsed);

			if (showEnlarged)
				tooltipVE.AddToClassList("tooltip-enlarged");
			else
				enlargedCoroutine = EnlargeCoroutine(tooltipVE);
		}

		public void ShowTooltip(TooltipSystem.Tooltip tooltip, bool showEnlarged, ref IEnumerator enlargedCoroutine)
		{
			// A null tooltip shows nothing and leaves enlargedCoroutine unchanged.
			if (tooltip != null)
			{
				ShowTooltip(tooltip.Key, showEnlarged, ref enlargedCoroutine);
			}
		}

		private void UpdatePosition(VisualElement tooltip)
		{
			Vector3 mousePos = Input.mousePosition;
			// Input.mousePosition counts y from the bottom of the screen and panel coordinates
			// count from the top, hence the flip before ScreenToPanel.
			mousePos.y = Screen.height - mousePos.y;
			Vector2 position = RuntimePanelUtils.ScreenToPanel(m_Root.panel, mousePos);

			Vector2 offset = CalcWindowOffset(position, new Vector2(tooltip.resolvedStyle.width, tooltip.resolvedStyle.height));

			Vector2 newPos = position + offset;
			tooltip.style.translate = new StyleTranslate(new Translate(newPos.x, newPos.y));
		}

		private void SetPositionCollapsed(GeometryChangedEvent evt)
		{
			var tooltip = evt.target as VisualElement;
			tooltip.UnregisterCallback<GeometryChangedEvent>(SetPositionCollapsed);

			UpdatePosition(tooltip);
		}

		private void SetPositionEnlarged(GeometryChangedEvent evt)
		{
			var tooltip = evt.target as VisualElement;
			tooltip.UnregisterCallback<GeometryChangedEvent>(SetPositionEnlarged);

			Vector2 position = tooltip.transform.position;
			// A tooltip that opened downward keeps its top edge. One that opened upward moves up
			// by its enlarged height less 30, so it still extends upward from the cursor.
			position.y += m_IsLastOpenDirectionDown ? 0f : -tooltip.resolvedStyle.height + 30; //30 is button height

			tooltip.style.translate = new StyleTranslate(new Translate(position.x, position.y));
		}

		private Vector2 CalcWindowOffset(Vector2 mousePosition, Vector2 tooltipSize)
		{
			Vector2 output = default;
			var resolution = m_TooltipDocument.panelSettings.referenceResolution;

			Vector2 gap = new Vector2(resolution.x - tooltipSize.x - BUFFER_ZONE_SIZE, tooltipSize.y + BUFFER_ZONE_SIZE);
			if (mousePosition.x > gap.x)
			{
				output.x += -tooltipSize.x;
			}
			if (mousePosition.y > gap.y)
			{
				m_IsLastOpenDirectionDown = false;
				output.y += -tooltipSize.y;
			}
			else
			{
				m_IsLastOpenDirectionDown = true;
				output.y += BOTTOM_OFFSET;
			}

			return output;
		}

		private string GetAndPrepareString(string key)
		{
			// For "Use $(#Brush){brushes} here", the key is "#Brush" and toReplace runs from "$"
			// to the first "}". It becomes "<link=#Brush><color=...>brushes</color></link>", so a
			// click sends "#Brush" to the Setup callback.
			string output = m_ReferenceProvider.LocalizationSystem.Localize(key);

			try
			{
				// startIndex stays 0 while markers are found, so each pass rescans from the start.
				// The loop still ends because the replacement text contains no "$(".
				int startIndex = 0;
				string hyperlinkKey = GetNextTooltipKey(output, ref startIndex);
				while (!string.IsNullOrEmpty(hyperlinkKey))
				{
					int keyBeginsAt = output.IndexOf(hyperlinkKey, startIndex);
					int firstCurlyBraceEndAt = output.IndexOf("}");

					//note that these are not cut at the exact pixel so we have to cut an extra letter at the start and end
					string toReplace = output.Substring(keyBeginsAt - 2, firstCurlyBraceEndAt - (keyBeginsAt - 2) + 1);
					int seperationIndex = toReplace.IndexOf("{");
					string hyperlinkText = toReplace.Substring(seperationIndex + 1, (toReplace.Length - (seperationIndex + 1)) - 1);

					CustomStyleProperty<Color> colorProperty = new CustomStyleProperty<Color>("--primary-hover-color");
					// The link colour comes from the root's --primary-hover-color custom style,
					// with a fixed colour when that style is unset.
					if (!m_TooltipDocument.rootVisualElement.customStyle.TryGetValue(colorProperty, out Color color))
					{
						color = new Color32(0x20, 0x85, 0xA6, 0xFF);
					}

					hyperlinkText = $"<link={hyperlinkKey}><color={color.ToHexString()}>{hyperlinkText}</color></link>";

					output = output.Replace(toReplace, hyperlinkText);

					//Next loop
					hyperlinkKey = GetNextTooltipKey(output, ref startIndex);
				}
			}
			catch
			{
				// Malformed markers, such as a missing brace that sends Substring out of range,
				// land here, and the text converted so far is returned.
				Debug.LogWarning("Failed to parse tooltip with key: " + key);
				return output;
			}

			return output;
		}

		private string GetNextTooltipKey(string text, ref int startIndex)
		{
			// Returns the text between "$(" and the next ")", keeping the '#'. A "$(" without a
			// following '#', or without a closing ")", returns null, which ends the scan in
			// GetAndPrepareString.
			int hyperLinkBeginning = text.IndexOf("$(", startIndex);
			if (hyperLinkBeginning < 0) return null;

			if (text[hyperLinkBeginning + 2] != '#')
			{
				startIndex = text.IndexOf(")", hyperLinkBeginning);
				return null;
			}

			int hyperLinkEnding = text.IndexOf(")", hyperLinkBeginning);
			if (hyperLinkEnding < 0) return null;
			// A "))" pair keeps the first ")" inside the key.
			if (text[hyperLinkEnding + 1] == ')')
				hyperLinkEnding++;

			return text.Substring(hyperLinkBeginning + 2, hyperLinkEnding - (hyperLinkBeginning + 2));
		}

		private void HyperlinkOnPointerOver(PointerOverLinkTagEvent evt)
		{
			Label label = evt.target as Label;
			// The link-cursor class is present only while the pointer is over a link.
			label.AddToClassList("link-cursor");
		}

		private void HyperlinkOnPointerOut(PointerOutLinkTagEvent evt)
		{
			Label label = evt.target as Label;
			label.RemoveFromClassList("link-cursor");
		}

		private void HyperlinkOnPointerUp(PointerUpLinkTagEvent evt)
		{
			m_OnShowTooltip?.Invoke(evt.linkID);
		}

		private IEnumerator EnlargeCoroutine(VisualElement tooltip)
		{
			// Real time is used, so the three-second follow is not affected by time scale.
			float endTime = Time.realtimeSinceStartup + 3;
			while (Time.realtimeSinceStartup <= endTime)
			{
				yield return null;
				UpdatePosition(tooltip);
			}

			tooltip.AddToClassList("tooltip-enlarge-transition");
			// One frame passes so that the transition class is in effect before the enlarged class
			// changes the size.
			yield return null;

			// Registered before the size change so that the resulting layout pass re-anchors the
			// tooltip.
			tooltip.RegisterCallback<GeometryChangedEvent>(SetPositionEnlarged);
			tooltip.AddToClassList("tooltip-enlarged");
		}
	}
}
