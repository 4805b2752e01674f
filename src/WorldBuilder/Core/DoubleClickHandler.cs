using UnityEngine;
using UnityEngine.UIElements;
using System.Windows.Forms; // You need to add a reference to System.Windows.Forms to get this namespace.

namespace WorldBuilder.Core
{
	/// <summary>Class for handling double clicks within a <see cref="UnityEngine.UIElements.VisualElement"/>.</summary>
	public class DoubleClickHandler : MonoBehaviour, IDoubleClickHandler
	{
		float doubleClickInterval = 500f;


		private long m_LastClickTime = 0;
		

		void Start()
		{
			// The operating system's double-click time in milliseconds replaces the 500 ms
			// fallback.
			doubleClickInterval = SystemInformation.DoubleClickTime;
		}

		/// <summary>Invokes a callback on a double click.</summary>
		/// <param name="evt">The mouse down event parameters.</param>
		/// <param name="element">The element the double click is performed on.</param>
		/// <param name="callback">The callback function, that is invoked on a double click.</param>
		public void InvokeCallbackOnDoubleClick(MouseDownEvent evt, VisualElement element, System.Action callback)
		{
			// Only left-button presses count.
			if (evt.button != 0)
			{
				return;
			}

			var time = evt.timestamp;

			// Either the event's own click count or a short gap since the last left click counts
			// as a double click.
			if (evt.clickCount == 2 ||
					(time - m_LastClickTime) < doubleClickInterval)
			{
				callback?.Invoke();
			}

			// Recorded even after firing, so a third quick click fires again.
			m_LastClickTime = time;
		}
	}
}
