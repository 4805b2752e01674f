/*
 * Formats a Color as 8-bit "#RRGGBBAA" hex, e.g. 0x20,0x85,0xA6,0xFF gives "#2085A6FF".
 */
using UnityEngine;

namespace WorldBuilder.Core.Tooltips
{
	public static class ColorExtensions
	{
		public static string ToHexString(this Color color)
		{
			Color32 col = color;
			return $"#{col.r:X2}{col.g:X2}{col.b:X2}{col.a:X2}";
		}

	}
}
