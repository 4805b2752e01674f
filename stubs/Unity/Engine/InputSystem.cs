// Stand-in for the Input System package (UnityEngine.InputSystem; see README "Stand-ins"): InputActions with plain and
// composite (OneModifier, TwoModifiers) keyboard bindings such as "<Keyboard>/s" and "<Keyboard>/ctrl". Keys are pressed by the
// player's `key` command (InputSystem.PressKeys); as with the input system's shortcut handling, when a binding with modifiers
// fires, plain bindings of the same key do not.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
	public enum InputActionType { Value, Button, PassThrough }
	public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

	public class InputAction : IDisposable
	{
		internal static readonly List<InputAction> s_Enabled = new List<InputAction>();
		internal readonly List<InputBinding> m_Bindings = new List<InputBinding>();

		/// <summary>
		/// The interactions, processors and expectedControlType arguments are ignored in this stub,
		/// while Unity's input system applies them to the action.
		/// </summary>
		public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
		{
			this.name = name; this.type = type;
			if (!string.IsNullOrEmpty(binding)) AddBinding(binding);
		}

		public string name { get; }
		public InputActionType type { get; }
		public bool enabled { get; private set; }
		public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
		public bool triggered => m_PerformedFrame == Time.frameCount && enabled;
		public IReadOnlyList<InputBinding> bindings => m_Bindings;
		int m_PerformedFrame = -1;

		public event Action<CallbackContext> started;
		public event Action<CallbackContext> performed;
		public event Action<CallbackContext> canceled;

		/// <summary>
		/// Interactions, processors and groups are dropped here, so a binding matches by its path
		/// alone; the input system applies them.
		/// </summary>
		public BindingSyntax AddBinding(string path, string interactions = null, string processors = null, string groups = null)
		{
			m_Bindings.Add(new InputBinding { path = path });
			return new BindingSyntax(this);
		}
		public CompositeSyntax AddCompositeBinding(string composite, string interactions = null, string processors = null)
		{
			var binding = new InputBinding { path = composite, isComposite = true };
			m_Bindings.Add(binding);
			return new CompositeSyntax(binding);
		}

		public void Enable() { if (enabled) return; enabled = true; phase = InputActionPhase.Waiting; s_Enabled.Add(this); }
		public void Disable() { if (!enabled) return; enabled = false; phase = InputActionPhase.Disabled; s_Enabled.Remove(this); }
		public void Dispose() => Disable();

		public bool IsPressed() => enabled && Score(InputSystem.s_Held) >= 0;
		public bool WasPressedThisFrame() => triggered;
		public bool WasPerformedThisFrame() => triggered;
		/// <summary>
		/// Gives 1 for a float while a matching binding is held, and the default otherwise, so
		/// Vector2 and other composite values always read as zero here; the input system reads the
		/// bound controls' actual value.
		/// </summary>
		public TValue ReadValue<TValue>() where TValue : struct => IsPressed() && typeof(TValue) == typeof(float) ? (TValue)(object)1f : default;
		public object ReadValueAsObject() => IsPressed() ? 1f : 0f;

		/// <summary>How many keys the best binding matched with the held keys (-1: none matches).</summary>
		internal int Score(HashSet<string> held)
		{
			int best = -1;
			foreach (InputBinding b in m_Bindings)
			{
				string[] keys = b.isComposite ? b.parts.Values.ToArray() : new[] { b.path };
				if (keys.Length > 0 && keys.All(k => held.Contains(InputSystem.KeyName(k)))) best = Math.Max(best, keys.Length);
			}
			return best;
		}

		internal void Fire()
		{
			m_PerformedFrame = Time.frameCount;
			phase = InputActionPhase.Started;
			Invoke(started, InputActionPhase.Started);
			phase = InputActionPhase.Performed;
			Invoke(performed, InputActionPhase.Performed);
		}
		internal void Release()
		{
			phase = InputActionPhase.Canceled;
			Invoke(canceled, InputActionPhase.Canceled);
			phase = enabled ? InputActionPhase.Waiting : InputActionPhase.Disabled;
		}
		void Invoke(Action<CallbackContext> handler, InputActionPhase p)
		{
			if (handler == null) return;
			foreach (Action<CallbackContext> h in handler.GetInvocationList())
			{
				try { h(new CallbackContext(this, p)); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		public struct CallbackContext
		{
			internal CallbackContext(InputAction action, InputActionPhase phase) { this.action = action; this.phase = phase; }
			public InputAction action { get; }
			public InputActionPhase phase { get; }
			public bool started => phase == InputActionPhase.Started;
			public bool performed => phase == InputActionPhase.Performed;
			public bool canceled => phase == InputActionPhase.Canceled;
			public double time => Time.timeAsDouble;
			public TValue ReadValue<TValue>() where TValue : struct => phase == InputActionPhase.Canceled ? default : typeof(TValue) == typeof(float) ? (TValue)(object)1f : default;
			public bool ReadValueAsButton() => phase != InputActionPhase.Canceled;
			public object ReadValueAsObject() => phase == InputActionPhase.Canceled ? 0f : 1f;
		}

		public struct BindingSyntax
		{
			readonly InputAction m_Action;
			internal BindingSyntax(InputAction action) { m_Action = action; }
			/// <summary>
			/// Changes the action's last binding, which may not be the one this syntax was returned
			/// for; the input system's BindingSyntax edits the binding it points at.
			/// </summary>
			public BindingSyntax WithPath(string path) { m_Action.m_Bindings[m_Action.m_Bindings.Count - 1].path = path; return this; }
		}

		public struct CompositeSyntax
		{
			readonly InputBinding m_Composite;
			internal CompositeSyntax(InputBinding composite) { m_Composite = composite; }
			/// <summary>
			/// Groups and processors are ignored, and a part with an empty binding path is left out
			/// instead of being added.
			/// </summary>
			public CompositeSyntax With(string name, string binding, string groups = null, string processors = null)
			{
				if (!string.IsNullOrEmpty(binding)) m_Composite.parts[name] = binding;
				return this;
			}
		}
	}

	public class InputBinding
	{
		public string path { get; set; }
		public bool isComposite { get; internal set; }
		internal readonly Dictionary<string, string> parts = new Dictionary<string, string>();
		public override string ToString() => isComposite ? path + "(" + string.Join(", ", parts.Select(p => p.Key + "=" + p.Value)) + ")" : path;
	}

	public static class InputSystem
	{
		internal static readonly HashSet<string> s_Held = new HashSet<string>();

		static readonly Dictionary<string, string> s_Aliases = new Dictionary<string, string>
		{
			{ "leftctrl", "ctrl" }, { "rightctrl", "ctrl" }, { "control", "ctrl" }, { "leftshift", "shift" }, { "rightshift", "shift" },
			{ "leftalt", "alt" }, { "rightalt", "alt" }, { "leftmeta", "meta" }, { "rightmeta", "meta" }, { "leftcommand", "meta" }, { "rightcommand", "meta" },
			{ "del", "delete" }, { "esc", "escape" }, { "return", "enter" }, { "numpadenter", "enter" }, { "ins", "insert" },
		};

		/// <summary>The key a binding path or a typed key name stands for ("&lt;Keyboard&gt;/leftCtrl" and "ctrl" are both "ctrl").</summary>
		public static string KeyName(string pathOrKey)
		{
			string key = pathOrKey.Trim();
			int slash = key.LastIndexOf('/');
			if (slash >= 0) key = key.Substring(slash + 1);
			key = key.Replace("#(", "").TrimEnd(')').ToLowerInvariant();
			return s_Aliases.TryGetValue(key, out string alias) ? alias : key;
		}

		/// <summary>Presses the keys together (e.g. "ctrl", "s"): the enabled actions whose bindings they match are performed.
		/// Returns the number of actions performed. The keys stay held until ReleaseKeys.</summary>
		public static int PressKeys(IEnumerable<string> keys)
		{
			ReleaseKeys();
			foreach (string k in keys) s_Held.Add(KeyName(k));
			var scored = InputAction.s_Enabled.ToArray().Select(a => (action: a, score: a.Score(s_Held))).Where(x => x.score >= 0).ToList();
			if (scored.Count == 0) return 0;
			int best = scored.Max(x => x.score);
			var fired = scored.Where(x => x.score == best).Select(x => x.action).ToList();
			foreach (InputAction a in fired) a.Fire();
			s_Fired.AddRange(fired);
			return fired.Count;
		}

		static readonly List<InputAction> s_Fired = new List<InputAction>();

		public static void ReleaseKeys()
		{
			s_Held.Clear();
			foreach (InputAction a in s_Fired.ToArray()) a.Release();
			s_Fired.Clear();
		}

		internal static void Reset()
		{
			s_Held.Clear();
			s_Fired.Clear();
			InputAction.s_Enabled.Clear();
		}
	}
}
