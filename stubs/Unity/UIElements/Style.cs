// Stand-in of Unity's UI Toolkit (UnityEngine.UIElements): style values. Inline style values are kept as
// set; resolvedStyle reads them back (there is no style sheet cascade and no layout engine).
using System;
using System.Globalization;
using System.Reflection;

namespace UnityEngine.UIElements
{
	public enum StyleKeyword { Undefined, Null, Auto, None, Initial }
	public enum LengthUnit { Pixel, Percent }
	public enum DisplayStyle { Flex, None }
	public enum Visibility { Visible, Hidden }
	public enum Position { Relative, Absolute }
	public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }
	public enum Wrap { NoWrap, Wrap, WrapReverse }
	public enum Align { Auto, FlexStart, Center, FlexEnd, Stretch }
	public enum Justify { FlexStart, Center, FlexEnd, SpaceBetween, SpaceAround, SpaceEvenly }
	public enum Overflow { Visible, Hidden }
	public enum WhiteSpace { Normal, NoWrap }
	public enum BackgroundPositionKeyword { Center, Top, Bottom, Left, Right }
	public enum BackgroundSizeType { Length, Cover, Contain }
	public enum Repeat { NoRepeat, Space, Round, Repeat }

	public struct Length : IEquatable<Length>
	{
		public float value;
		public LengthUnit unit;
		public Length(float value, LengthUnit unit = LengthUnit.Pixel) { this.value = value; this.unit = unit; }
		public static Length Percent(float value) => new Length(value, LengthUnit.Percent);
		public static implicit operator Length(float value) => new Length(value);
		public bool Equals(Length other) => value == other.value && unit == other.unit;
		public override bool Equals(object obj) => obj is Length l && Equals(l);
		public override int GetHashCode() => value.GetHashCode() ^ (int)unit;
		public override string ToString() => unit == LengthUnit.Percent ? value.ToString(CultureInfo.InvariantCulture) + "%" : value.ToString(CultureInfo.InvariantCulture) + "px";
	}

	/// <summary>
	/// This stub defines no == or != operators, unlike Unity's StyleLength, which has them. Only
	/// the field-by-field ValueType.Equals compares two values here. StyleFloat, StyleInt,
	/// StyleColor and the background and translate wrappers below lack them too.
	/// </summary>
	public struct StyleLength
	{
		public Length value;
		public StyleKeyword keyword;
		public StyleLength(float v) { value = v; keyword = StyleKeyword.Undefined; }
		public StyleLength(Length v) { value = v; keyword = StyleKeyword.Undefined; }
		public StyleLength(StyleKeyword k) { value = default; keyword = k; }
		public static implicit operator StyleLength(float v) => new StyleLength(v);
		public static implicit operator StyleLength(Length v) => new StyleLength(v);
		public static implicit operator StyleLength(StyleKeyword k) => new StyleLength(k);
	}

	public struct StyleFloat
	{
		public float value;
		public StyleKeyword keyword;
		public StyleFloat(float v) { value = v; keyword = StyleKeyword.Undefined; }
		public StyleFloat(StyleKeyword k) { value = 0; keyword = k; }
		public static implicit operator StyleFloat(float v) => new StyleFloat(v);
		public static implicit operator StyleFloat(StyleKeyword k) => new StyleFloat(k);
	}

	public struct StyleInt
	{
		public int value;
		public StyleKeyword keyword;
		public StyleInt(int v) { value = v; keyword = StyleKeyword.Undefined; }
		public StyleInt(StyleKeyword k) { value = 0; keyword = k; }
		public static implicit operator StyleInt(int v) => new StyleInt(v);
		public static implicit operator StyleInt(StyleKeyword k) => new StyleInt(k);
	}

	public struct StyleColor
	{
		public Color value;
		public StyleKeyword keyword;
		public StyleColor(Color v) { value = v; keyword = StyleKeyword.Undefined; }
		public StyleColor(StyleKeyword k) { value = default; keyword = k; }
		public static implicit operator StyleColor(Color v) => new StyleColor(v);
		public static implicit operator StyleColor(StyleKeyword k) => new StyleColor(k);
	}

	public struct StyleEnum<T> where T : struct, IConvertible
	{
		public T value;
		public StyleKeyword keyword;
		public StyleEnum(T v) { value = v; keyword = StyleKeyword.Undefined; }
		public StyleEnum(StyleKeyword k) { value = default; keyword = k; }
		public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
		public static implicit operator StyleEnum<T>(StyleKeyword k) => new StyleEnum<T>(k);
		public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.keyword == b.keyword && a.value.Equals(b.value);
		public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !(a == b);
		public override bool Equals(object obj) => obj is StyleEnum<T> other && this == other;
		public override int GetHashCode() => value.GetHashCode() ^ (int)keyword;
	}

	public struct Background
	{
		public Texture2D texture;
		public Sprite sprite;
		public RenderTexture renderTexture;
		public static Background FromTexture2D(Texture2D t) => new Background { texture = t };
		public static Background FromRenderTexture(RenderTexture t) => new Background { renderTexture = t };
		public static Background FromSprite(Sprite s) => new Background { sprite = s };
	}

	public struct StyleBackground
	{
		public Background value;
		public StyleKeyword keyword;
		public StyleBackground(Background v) { value = v; keyword = StyleKeyword.Undefined; }
		public StyleBackground(Texture2D v) : this(Background.FromTexture2D(v)) { }
		public StyleBackground(Sprite v) : this(Background.FromSprite(v)) { }
		public StyleBackground(StyleKeyword k) { value = default; keyword = k; }
		public static implicit operator StyleBackground(Background v) => new StyleBackground(v);
		public static implicit operator StyleBackground(Texture2D v) => new StyleBackground(v);
		public static implicit operator StyleBackground(StyleKeyword k) => new StyleBackground(k);
	}

	public struct BackgroundPosition
	{
		public BackgroundPositionKeyword keyword;
		public Length offset;
		public BackgroundPosition(BackgroundPositionKeyword keyword) { this.keyword = keyword; offset = 0; }
		public BackgroundPosition(BackgroundPositionKeyword keyword, Length offset) { this.keyword = keyword; this.offset = offset; }
	}

	public struct StyleBackgroundPosition
	{
		public BackgroundPosition value;
		public StyleKeyword keyword;
		public StyleBackgroundPosition(BackgroundPosition v) { value = v; keyword = StyleKeyword.Undefined; }
		public StyleBackgroundPosition(StyleKeyword k) { value = default; keyword = k; }
		public static implicit operator StyleBackgroundPosition(BackgroundPosition v) => new StyleBackgroundPosition(v);
		public static implicit operator StyleBackgroundPosition(StyleKeyword k) => new StyleBackgroundPosition(k);
	}

	public struct BackgroundSize
	{
		public BackgroundSizeType sizeType;
		public Length x, y;
		public BackgroundSize(BackgroundSizeType sizeType) { this.sizeType = sizeType; x = y = new Length(0); }
		public BackgroundSize(Length x, Length y) { sizeType = BackgroundSizeType.Length; this.x = x; this.y = y; }
	}

	public struct StyleBackgroundSize
	{
		public BackgroundSize value;
		public StyleKeyword keyword;
		public StyleBackgroundSize(BackgroundSize v) { value = v; keyword = StyleKeyword.Undefined; }
		public StyleBackgroundSize(StyleKeyword k) { value = default; keyword = k; }
		public static implicit operator StyleBackgroundSize(BackgroundSize v) => new StyleBackgroundSize(v);
		public static implicit operator StyleBackgroundSize(StyleKeyword k) => new StyleBackgroundSize(k);
	}

	public struct BackgroundRepeat
	{
		public Repeat x, y;
		public BackgroundRepeat(Repeat x, Repeat y) { this.x = x; this.y = y; }
	}

	public struct StyleBackgroundRepeat
	{
		public BackgroundRepeat value;
		public StyleKeyword keyword;
		public StyleBackgroundRepeat(BackgroundRepeat v) { value = v; keyword = StyleKeyword.Undefined; }
		public StyleBackgroundRepeat(StyleKeyword k) { value = default; keyword = k; }
		public static implicit operator StyleBackgroundRepeat(BackgroundRepeat v) => new StyleBackgroundRepeat(v);
		public static implicit operator StyleBackgroundRepeat(StyleKeyword k) => new StyleBackgroundRepeat(k);
	}

	public struct Translate
	{
		public Length x, y;
		public float z;
		public Translate(Length x, Length y, float z = 0) { this.x = x; this.y = y; this.z = z; }
	}

	public struct StyleTranslate
	{
		public Translate value;
		public StyleKeyword keyword;
		public StyleTranslate(Translate v) { value = v; keyword = StyleKeyword.Undefined; }
		public StyleTranslate(StyleKeyword k) { value = default; keyword = k; }
		public static implicit operator StyleTranslate(Translate v) => new StyleTranslate(v);
		public static implicit operator StyleTranslate(StyleKeyword k) => new StyleTranslate(k);
	}

	/// <summary>The inline style values of an element (an interface in Unity; here the values themselves).</summary>
	public sealed class IStyle
	{
		public StyleEnum<DisplayStyle> display { get; set; }
		public StyleEnum<Visibility> visibility { get; set; }
		public StyleEnum<Position> position { get; set; }
		public StyleEnum<FlexDirection> flexDirection { get; set; }
		public StyleEnum<Wrap> flexWrap { get; set; }
		public StyleEnum<Align> alignItems { get; set; }
		public StyleEnum<Align> alignSelf { get; set; }
		public StyleEnum<Align> alignContent { get; set; }
		public StyleEnum<Justify> justifyContent { get; set; }
		public StyleEnum<Overflow> overflow { get; set; }
		public StyleEnum<WhiteSpace> whiteSpace { get; set; }
		public StyleEnum<TextAnchor> unityTextAlign { get; set; }
		public StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; }
		public StyleEnum<ScaleMode> unityBackgroundScaleMode { get; set; }
		public StyleFloat flexGrow { get; set; }
		public StyleFloat flexShrink { get; set; }
		public StyleFloat opacity { get; set; }
		public StyleFloat borderTopWidth { get; set; }
		public StyleFloat borderRightWidth { get; set; }
		public StyleFloat borderBottomWidth { get; set; }
		public StyleFloat borderLeftWidth { get; set; }
		public StyleLength width { get; set; }
		public StyleLength height { get; set; }
		public StyleLength minWidth { get; set; }
		public StyleLength minHeight { get; set; }
		public StyleLength maxWidth { get; set; }
		public StyleLength maxHeight { get; set; }
		public StyleLength left { get; set; }
		public StyleLength top { get; set; }
		public StyleLength right { get; set; }
		public StyleLength bottom { get; set; }
		public StyleLength marginLeft { get; set; }
		public StyleLength marginTop { get; set; }
		public StyleLength marginRight { get; set; }
		public StyleLength marginBottom { get; set; }
		public StyleLength paddingLeft { get; set; }
		public StyleLength paddingTop { get; set; }
		public StyleLength paddingRight { get; set; }
		public StyleLength paddingBottom { get; set; }
		public StyleLength borderTopLeftRadius { get; set; }
		public StyleLength borderTopRightRadius { get; set; }
		public StyleLength borderBottomLeftRadius { get; set; }
		public StyleLength borderBottomRightRadius { get; set; }
		public StyleLength fontSize { get; set; }
		public StyleColor color { get; set; }
		public StyleColor backgroundColor { get; set; }
		public StyleColor unityBackgroundImageTintColor { get; set; }
		public StyleColor borderTopColor { get; set; }
		public StyleColor borderRightColor { get; set; }
		public StyleColor borderBottomColor { get; set; }
		public StyleColor borderLeftColor { get; set; }
		public StyleBackground backgroundImage { get; set; }
		public StyleBackgroundPosition backgroundPositionX { get; set; }
		public StyleBackgroundPosition backgroundPositionY { get; set; }
		public StyleBackgroundSize backgroundSize { get; set; }
		public StyleBackgroundRepeat backgroundRepeat { get; set; }
		public StyleTranslate translate { get; set; }

		/// <summary>Sets values from a USS declaration list ("width: 100px; display: none"), as UXML's style attribute does.</summary>
		internal void Parse(string declarations)
		{
			foreach (string declaration in declarations.Split(';'))
			{
				int colon = declaration.IndexOf(':');
				if (colon < 0)
					continue;
				string name = declaration.Substring(0, colon).Trim();
				string text = declaration.Substring(colon + 1).Trim();
				if (name == "-unity-font-style")
					name = "-unity-font-style-and-weight";
				PropertyInfo property = typeof(IStyle).GetProperty(ToCamelCase(name));
				object value = property == null ? null : ParseValue(property.PropertyType, text);
				if (value != null)
					property.SetValue(this, value);
			}
		}

		static string ToCamelCase(string name)
		{
			string[] parts = name.Trim('-').Split('-');
			string result = parts[0];
			for (int i = 1; i < parts.Length; i++)
				result += char.ToUpperInvariant(parts[i][0]) + parts[i].Substring(1);
			return result;
		}

		/// <summary>
		/// Only lengths, floats, colors, enums and style keywords are read here. Any other property
		/// type gives null, and Parse skips that declaration silently. Examples are
		/// background-image, background-size, background-position, background-repeat, translate and
		/// StyleInt values. Unity parses a UXML style attribute with its full USS parser, which
		/// reads those properties as well.
		/// </summary>
		static object ParseValue(Type type, string text)
		{
			if (text.Length > 0 && char.IsLetter(text[0]) && Enum.TryParse(text, true, out StyleKeyword keyword) && keyword != StyleKeyword.Undefined && keyword != StyleKeyword.Null)
			{
				if (!type.IsGenericType || !Enum.TryParse(type.GetGenericArguments()[0], text.Replace("-", ""), true, out _))
					return Activator.CreateInstance(type, keyword);
			}
			if (type == typeof(StyleLength))
				return TryParseLength(text, out Length length) ? new StyleLength(length) : null;
			if (type == typeof(StyleFloat))
				return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? new StyleFloat(f) : null;
			if (type == typeof(StyleColor))
				return TryParseColor(text, out Color color) ? new StyleColor(color) : null;
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(StyleEnum<>))
			{
				Type enumType = type.GetGenericArguments()[0];
				return Enum.TryParse(enumType, text.Replace("-", ""), true, out object e) ? Activator.CreateInstance(type, e) : null;
			}
			return null;
		}

		internal static bool TryParseLength(string text, out Length length)
		{
			LengthUnit unit = text.EndsWith("%") ? LengthUnit.Percent : LengthUnit.Pixel;
			bool ok = float.TryParse(text.TrimEnd('%').Replace("px", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out float value);
			length = new Length(value, unit);
			return ok;
		}

		/// <summary>
		/// Besides hex and rgb()/rgba() forms, this stub knows only six color names. USS accepts
		/// the much longer list of CSS color keywords, so a name such as "yellow" returns false
		/// here and leaves its declaration unset.
		/// </summary>
		internal static bool TryParseColor(string text, out Color color)
		{
			color = new Color(0, 0, 0, 1);
			if (text.StartsWith("#"))
			{
				string hex = text.Substring(1);
				if (hex.Length == 3 || hex.Length == 4)
				{
					string longHex = "";
					foreach (char c in hex)
						longHex += new string(c, 2);
					hex = longHex;
				}
				if (hex.Length != 6 && hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
					return false;
				if (hex.Length == 6)
					v = (v << 8) | 0xff;
				color = new Color((v >> 24) / 255f, ((v >> 16) & 0xff) / 255f, ((v >> 8) & 0xff) / 255f, (v & 0xff) / 255f);
				return true;
			}
			if (text.StartsWith("rgb"))
			{
				string[] parts = text.Substring(text.IndexOf('(') + 1).TrimEnd(')').Split(',');
				float Part(int i) => float.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
				color = new Color(Part(0) / 255f, Part(1) / 255f, Part(2) / 255f, parts.Length > 3 ? Part(3) : 1);
				return true;
			}
			switch (text)
			{
				case "white": color = new Color(1, 1, 1, 1); return true;
				case "black": return true;
				case "red": color = new Color(1, 0, 0, 1); return true;
				case "green": color = new Color(0, 1, 0, 1); return true;
				case "blue": color = new Color(0, 0, 1, 1); return true;
				case "transparent": color = new Color(0, 0, 0, 0); return true;
			}
			return false;
		}
	}

	public struct CustomStyleProperty<T>
	{
		public CustomStyleProperty(string propertyName) { name = propertyName; }
		public string name { get; }
	}

	/// <summary>The custom properties (--name) that the element's style sheets and its parents' declare.</summary>
	public interface ICustomStyle
	{
		bool TryGetValue(CustomStyleProperty<float> property, out float value);
		bool TryGetValue(CustomStyleProperty<int> property, out int value);
		bool TryGetValue(CustomStyleProperty<Color> property, out Color value);
		bool TryGetValue(CustomStyleProperty<string> property, out string value);
	}

	/// <summary>The values an element is drawn with: its size from the inline values (no style sheets, no layout engine).</summary>
	public sealed class IResolvedStyle
	{
		readonly VisualElement m_Element;
		internal IResolvedStyle(VisualElement element) { m_Element = element; }
		/// <summary>
		/// Only width and height exist here, and both are read from layout. Unity's resolvedStyle
		/// exposes every style property as computed after the style sheet cascade.
		/// </summary>
		public float width => m_Element.layout.width;
		public float height => m_Element.layout.height;
	}
}
