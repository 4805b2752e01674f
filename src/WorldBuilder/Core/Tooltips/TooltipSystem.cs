/*
 * Drives hover tooltips for the UI. Each frame it picks the element under the mouse, and after
 * 0.75 seconds of hovering it shows the tooltip named by that element's tooltip string. It clears
 * everything once the pointer has been away for 0.25 seconds. Keys are looked up in a static table
 * loaded from a CSV of Key, Type and Value. The Type selects the text, image or video factory, or
 * opens a URL, and keys not in the table become localized text. Links clicked in text tooltips
 * stack new enlarged tooltips, and each covered tooltip gets an overlay that removes the tooltips
 * above it when clicked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CsvHelper;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.Core.Tooltips
{
	public class TooltipSystem : MonoBehaviour
	{
		[SerializeField]
		private UIDocument m_TooltipDocument;

		[Header("Factories")]
		[SerializeField]
		private TextTooltipFactory m_TextTooltipFactory = new TextTooltipFactory();
		[SerializeField]
		private ImageTooltipFactory m_ImageTooltipFactory = new ImageTooltipFactory();
		[SerializeField]
		private VideoTooltipFactory m_VideoTooltipFactory = new VideoTooltipFactory();

		public class Tooltip
		{
			public string Key { get; set; }
			public string Type { get; set; }
			public string Value { get; set; }
		}

		private const string PREVIOUS_TOOLTIP_OVERLAY_NAME = "PreviousTooltipOverlay";

		private const float TIME_TILL_Start = 0.75f;
		private const float TIME_TILL_STOP = 0.25f;

		private static Dictionary<string, Tooltip> m_Tooltips = new Dictionary<string, Tooltip>();

		private VisualElement m_LastTooltipTarget;
		private float m_TimeAtLastHover;
		private float m_TimeAtHoverStart;

		private Coroutine m_EnlargeCoroutine = default;

		private void Start()
		{
			m_TextTooltipFactory.Setup(m_TooltipDocument, (key) => ShowTooltip(key, true));
			m_ImageTooltipFactory.Setup(m_TooltipDocument);
			m_VideoTooltipFactory.Setup(m_TooltipDocument);
		}

		private void Update()
		{
			VisualElement tooltip = FindElementOverInPanel(m_TooltipDocument.rootVisualElement.panel);
			// A pointer over an open tooltip counts as still hovering the element that opened it,
			// so moving onto the tooltip does not close it.
			if (m_TooltipDocument.rootVisualElement.Contains(tooltip)) tooltip = m_LastTooltipTarget;
			// Elements with no tooltip string count as empty space.
			if (tooltip != null && string.IsNullOrEmpty(tooltip.tooltip)) tooltip = null;

			if (tooltip != null)
			{
				if (m_LastTooltipTarget == null)
				{
					m_LastTooltipTarget = tooltip;

					m_TimeAtHoverStart = Time.time;
					m_TimeAtLastHover = Time.time;
				}
				else if (m_LastTooltipTarget == tooltip)
				{
					m_TimeAtLastHover = Time.time;
					TryShowTooltip();
				}
				else if (TryStopShowTooltip())
				{
					// A new target is taken only after the old one has gone 0.25 seconds without
					// hover and its tooltips have been cleared. Until then the old timestamps
					// stay.
					m_LastTooltipTarget = tooltip;

					m_TimeAtHoverStart = Time.time;
					m_TimeAtLastHover = Time.time;

				}
			}
			else if (m_LastTooltipTarget != null)
			{
				TryStopShowTooltip();
			}
		}

		public static void Setup()
		{
			LoadTooltipFile(Path.Combine(Application.streamingAssetsPath, "Tooltips/Tooltips.csv"));
		}

		public static void LoadTooltipFile(string filePath)
		{
			// A missing file is skipped silently and the table stays as it was.
			if (!File.Exists(filePath))
				return;

			using StreamReader reader = new StreamReader(filePath);
			using CsvReader csv = new CsvReader(reader, CultureInfo.InvariantCulture, false);

			foreach (Tooltip tooltip in csv.GetRecords<Tooltip>().ToList())
			{
				// The table is static and shared. A later row or file with the same key replaces
				// the earlier entry.
				m_Tooltips[tooltip.Key] = tooltip;
			}
		}

		private VisualElement FindElementOverInPanel(IPanel panel)
		{
			if (panel == null) return null;

			Vector3 mousePos = Input.mousePosition;
			mousePos.y = Screen.height - mousePos.y;
			Vector2 transformedPos = RuntimePanelUtils.ScreenToPanel(panel, mousePos);

			return panel.Pick(transformedPos);
		}

		private void TryShowTooltip()
		{
			// For example, hover starting at t=10.0 shows the tooltip on the first frame after
			// t=10.75.
			if (Time.time - m_TimeAtHoverStart <= TIME_TILL_Start)
				return;

			// While any tooltip is open, hovering opens no more. Further tooltips come only from
			// link clicks.
			if (m_TooltipDocument.rootVisualElement.childCount > 0)
				return;

			string text = m_LastTooltipTarget.tooltip;
			ShowTooltip(text, false);
		}

		private void ShowTooltip(string key, bool showEnlarged, string parameter = null)
		{
			if (m_EnlargeCoroutine != null)
			{
				StopCoroutine(m_EnlargeCoroutine);
				m_EnlargeCoroutine = null;
			}

			// The current topmost tooltip is captured before the new one is added, so it can
			// become the previous one.
			VisualElement oldTooltip = m_TooltipDocument.rootVisualElement.childCount >= 1 ? m_TooltipDocument.rootVisualElement.Children().Last() : null;

			if (m_Tooltips.TryGetValue(key, out Tooltip tooltip))
			{
				// Type is matched case-insensitively. "cmd" shows nothing, yet the old tooltip
				// still gets its overlay below.
				switch (tooltip.Type.ToLower())
				{
					case "cmd":
						break;
					case "tooltip":
						IEnumerator enlargedCoroutine = null;
						m_TextTooltipFactory.ShowTooltip(tooltip, showEnlarged, ref enlargedCoroutine);
						if (enlargedCoroutine != null)
							m_EnlargeCoroutine = StartCoroutine(enlargedCoroutine);
						break;
					case "tooltip_image":
						m_ImageTooltipFactory.ShowTooltip(tooltip);
						break;
					case "tooltip_video":
						m_VideoTooltipFactory.ShowTooltip(tooltip);
						break;
					case "url":
						Application.OpenURL(tooltip.Value);
						break;
				}
			}
			else
			{
				// Keys missing from the table go to the text factory as localization keys.
				IEnumerator enlargedCoroutine = null;
				m_TextTooltipFactory.ShowTooltip(key, showEnlarged, ref enlargedCoroutine);
				if (enlargedCoroutine != null)
					m_EnlargeCoroutine = StartCoroutine(enlargedCoroutine);
			}

			if (oldTooltip != null)
				PreparePreviousTooltip(oldTooltip);
		}

		private bool TryStopShowTooltip()
		{
			if (Time.time - m_TimeAtLastHover <= TIME_TILL_STOP)
				return false;

			// Clearing the root removes every stacked tooltip, and null tells the video factory to
			// destroy all its players.
			m_TooltipDocument.rootVisualElement.Clear();
			m_VideoTooltipFactory.OnTooltipDestroyed(null);
			if (m_EnlargeCoroutine != null)
			{
				StopCoroutine(m_EnlargeCoroutine);
				m_EnlargeCoroutine = null;
			}
			return true;
		}

		private void PreparePreviousTooltip(VisualElement tooltip)
		{
			// Each tooltip template needs an element with this name, because Q returns null
			// without it.
			VisualElement overlay = tooltip.Q(PREVIOUS_TOOLTIP_OVERLAY_NAME);
			overlay.style.display = DisplayStyle.Flex;
			overlay.RegisterCallback<PointerUpEvent>(ShowPreviousTooltip);
		}

		private void ShowPreviousTooltip(PointerUpEvent evt)
		{
			VisualElement overlay = evt.target as VisualElement;
			VisualElement oldTooltip = overlay.parent;

			// Walks down from the topmost child and removes each tooltip stacked above the clicked
			// one, releasing any video it held.
			for (int i = m_TooltipDocument.rootVisualElement.childCount - 1; i >= 0; i--)
			{
				VisualElement element = m_TooltipDocument.rootVisualElement[i];
				if (element == oldTooltip) break;

				m_TooltipDocument.rootVisualElement.RemoveAt(i);
				m_VideoTooltipFactory.OnTooltipDestroyed(element);
			}

			// The hidden overlay no longer covers the restored tooltip.
			overlay.style.display = DisplayStyle.None;
			overlay.UnregisterCallback<PointerUpEvent>(ShowPreviousTooltip);
		}
	}
}
