// Stand-in of Unity's UI Toolkit (UnityEngine.UIElements): UIDocument, PanelSettings, style sheets and
// VisualTreeAsset with a UXML loader. Style sheets are kept as references (their text is not applied).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
	public class StyleSheet : ScriptableObject
	{
		/// <summary>The file the sheet was read from, and its text.</summary>
		public string path { get; private set; }
		public string text { get; private set; }

		public static StyleSheet FromFile(string path) => Load<StyleSheet>(path);

		/// <summary>The value of the first declaration of a custom property (--name) in this sheet or the sheets it imports.</summary>
		internal string FindCustomProperty(string propertyName, int depth = 0)
		{
			if (text == null || depth > 8)
				return null;
			Match declaration = Regex.Match(text, Regex.Escape(propertyName) + @"\s*:\s*([^;}]+)");
			if (declaration.Success)
				return declaration.Groups[1].Value.Trim();
			foreach (Match import in Regex.Matches(text, @"@import\s+(?:url\()?[""']?([^""')]+)"))
			{
				string imported = Path.Combine(Path.GetDirectoryName(path), Uri.UnescapeDataString(import.Groups[1].Value.Split('?', '#')[0]));
				if (FromFile(imported)?.FindCustomProperty(propertyName, depth + 1) is string value)
					return value;
			}
			return null;
		}

		protected static T Load<T>(string path) where T : StyleSheet, new()
		{
			if (!File.Exists(path))
				return null;
			return new T { name = Path.GetFileNameWithoutExtension(path), path = path, text = File.ReadAllText(path) };
		}
	}

	public class ThemeStyleSheet : StyleSheet
	{
		public static new ThemeStyleSheet FromFile(string path) => Load<ThemeStyleSheet>(path);
	}

	/// <summary>The settings of a panel; the documents that share them are drawn in one panel.</summary>
	public class PanelSettings : ScriptableObject
	{
		Panel m_Panel;

		public ThemeStyleSheet themeStyleSheet { get; set; }
		public Vector2Int referenceResolution { get; set; } = new Vector2Int(1200, 800);
		public float sortingOrder { get; set; }
		internal Panel panel => m_Panel ??= new Panel();
	}

	/// <summary>Shows a VisualTreeAsset in the panel of its PanelSettings while it is enabled; disabling it
	/// removes the tree, enabling it builds a new one from the asset (as Unity does).</summary>
	public class UIDocument : MonoBehaviour
	{
		static readonly List<UIDocument> s_Shown = new List<UIDocument>();

		VisualTreeAsset m_VisualTreeAsset;
		TemplateContainer m_Root;

		public PanelSettings panelSettings { get; set; }
		public float sortingOrder { get; set; }
		public VisualElement rootVisualElement => m_Root;

		public VisualTreeAsset visualTreeAsset
		{
			get => m_VisualTreeAsset;
			set
			{
				m_VisualTreeAsset = value;
				if (m_Root != null)
				{
					m_Root.Clear();
					m_VisualTreeAsset?.CloneTree(m_Root);
				}
			}
		}

		/// <summary>The enabled documents, the ones drawn on top last.</summary>
		internal static IReadOnlyList<UIDocument> Shown => s_Shown;

		void OnEnable()
		{
			m_Root = new TemplateContainer(m_VisualTreeAsset?.name) { name = gameObject.name + "-container", pickingMode = PickingMode.Ignore };
			m_Root.style.position = Position.Absolute;
			m_VisualTreeAsset?.CloneTree(m_Root);
			s_Shown.Add(this);
			s_Shown.Sort((a, b) => a.sortingOrder.CompareTo(b.sortingOrder));
			if (panelSettings != null)
			{
				int index = s_Shown.Count(d => d != this && d.panelSettings == panelSettings && d.sortingOrder <= sortingOrder);
				panelSettings.panel.visualTree.hierarchy.Insert(index, m_Root);
			}
		}

		void OnDisable()
		{
			s_Shown.Remove(this);
			m_Root?.RemoveFromHierarchy();
			m_Root = null;
		}
	}

	/// <summary>A UXML view: builds its elements (ui: and engine: tags, templates, style references) into a tree.</summary>
	public class VisualTreeAsset : ScriptableObject
	{
		XElement m_Root;
		string m_Path;

		public static VisualTreeAsset FromFile(string path)
		{
			if (!File.Exists(path))
				return null;
			return new VisualTreeAsset { name = Path.GetFileNameWithoutExtension(path), m_Path = Path.GetFullPath(path), m_Root = XDocument.Load(path).Root };
		}

		public TemplateContainer Instantiate() => CloneTree();

		public TemplateContainer CloneTree()
		{
			TemplateContainer container = new TemplateContainer(name);
			CloneTree(container);
			return container;
		}

		public void CloneTree(VisualElement target)
		{
			if (m_Root == null)
				return;
			Dictionary<string, VisualTreeAsset> templates = new Dictionary<string, VisualTreeAsset>();
			foreach (XElement child in m_Root.Elements())
				Build(child, target, templates);
		}

		void Build(XElement node, VisualElement parent, Dictionary<string, VisualTreeAsset> templates)
		{
			string tag = node.Name.LocalName;
			switch (tag)
			{
				case "Template":
					VisualTreeAsset template = FromFile(ResolvePath((string)node.Attribute("src") ?? (string)node.Attribute("path")));
					if (template == null)
						Debug.LogWarning("UXML " + m_Path + ": template not found: " + (string)node.Attribute("src"));
					templates[(string)node.Attribute("name") ?? ""] = template;
					return;
				case "Style":
					StyleSheet sheet = StyleSheet.FromFile(ResolvePath((string)node.Attribute("src") ?? (string)node.Attribute("path")));
					if (sheet != null)
						parent.styleSheets.Add(sheet);
					return;
				// Overrides of attributes on a template instance are dropped here, unlike Unity,
				// which applies them to the named elements of the instance; the elements cloned
				// from the template keep the template's own attribute values.
				case "AttributeOverrides":
					return;
			}

			VisualElement element;
			if (tag == "Instance")
			{
				templates.TryGetValue((string)node.Attribute("template") ?? "", out VisualTreeAsset template);
				element = template?.CloneTree() ?? new TemplateContainer((string)node.Attribute("template"));
			}
			else
			{
				Type type = FindElementType(tag);
				if (type == null)
				{
					Debug.LogWarning("UXML " + m_Path + ": unknown element " + tag);
					type = typeof(VisualElement);
				}
				element = (VisualElement)Activator.CreateInstance(type);
			}
			SetAttributes(element, node);
			parent.Add(element);
			foreach (XElement child in node.Elements())
				Build(child, element, templates);
		}

		static Type FindElementType(string tag)
		{
			Type type = typeof(VisualElement).Assembly.GetType("UnityEngine.UIElements." + tag);
			if (type == null && tag.Contains('.'))
				type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(tag)).FirstOrDefault(t => t != null);
			return type != null && typeof(VisualElement).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null ? type : null;
		}

		/// <summary>A src path: relative to this file, or to the Resources folder, or a project:// path below Resources.</summary>
		string ResolvePath(string src)
		{
			if (string.IsNullOrEmpty(src))
				return "";
			src = Uri.UnescapeDataString(src.Split('?', '#')[0]);
			if (src.StartsWith("project://database/"))
				src = src.Substring("project://database/".Length);
			string resources = Path.Combine(Application.dataPath, "Resources");
			int inResources = src.IndexOf("Resources/", StringComparison.Ordinal);
			string[] candidates =
			{
				Path.Combine(Path.GetDirectoryName(m_Path), src),
				Path.Combine(resources, src.TrimStart('/')),
				inResources >= 0 ? Path.Combine(resources, src.Substring(inResources + "Resources/".Length)) : null,
			};
			return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
		}

		static readonly string[] s_FirstAttributes = { "choices", "low-value", "high-value", "multiline" };

		/// <summary>Sets the attributes: name, class, style, and each other one onto the property of the same name (kebab-case to camelCase).</summary>
		static void SetAttributes(VisualElement element, XElement node)
		{
			IEnumerable<XAttribute> attributes = node.Attributes().Where(a => !a.IsNamespaceDeclaration)
				.OrderBy(a => Array.IndexOf(s_FirstAttributes, a.Name.LocalName) is int i && i >= 0 ? i : s_FirstAttributes.Length);
			foreach (XAttribute attribute in attributes)
			{
				string attributeName = attribute.Name.LocalName;
				string text = attribute.Value;
				switch (attributeName)
				{
					case "name": element.name = text; continue;
					case "class":
						foreach (string className in text.Split(' ', StringSplitOptions.RemoveEmptyEntries))
							element.AddToClassList(className);
						continue;
					case "style": element.style.Parse(text); continue;
					case "template": continue;
					case "enabled": element.SetEnabled(text != "false"); continue;
				}
				string[] parts = attributeName.Split('-');
				string propertyName = parts[0] + string.Concat(parts.Skip(1).Select(p => p.Length == 0 ? p : char.ToUpperInvariant(p[0]) + p.Substring(1)));
				PropertyInfo property = element.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
				if (property == null || !property.CanWrite)
					continue;
				object value = ParseAttribute(property.PropertyType, text);
				if (value != null)
					property.SetValue(element, value);
			}
		}

		static object ParseAttribute(Type type, string text)
		{
			if (type == typeof(string))
				return text;
			if (type == typeof(bool))
				return bool.TryParse(text, out bool b) ? b : null;
			if (type == typeof(int))
				return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : null;
			if (type == typeof(float))
				return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : null;
			if (type.IsEnum)
				return Enum.TryParse(type, text.Replace("-", ""), true, out object e) ? e : null;
			if (type == typeof(List<string>))
				return text.Split(',').Select(s => s.Trim()).ToList();
			// Only string, bool, int, float, enum and List<string> properties get values from UXML
			// in this stub; an attribute bound to any other type, such as a Color or a double,
			// leaves the property unchanged, whereas Unity parses those attribute types too.
			return null;
		}
	}
}
