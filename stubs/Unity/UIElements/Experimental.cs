// Stand-in of Unity's UI Toolkit (UnityEngine.UIElements.Experimental): imported by the program, no member called.
namespace UnityEngine.UIElements.Experimental
{
	public static class Easing
	{
		public static float Linear(float t) => t;
	}
}
