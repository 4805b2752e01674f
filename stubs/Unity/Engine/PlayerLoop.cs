// Stand-in for Unity's player loop (Unity engine; see README "Stand-ins"): runs one frame on virtual time (Start, Update,
// coroutines, LateUpdate, the UI scheduler, end-of-frame coroutines, pending destroys) and sends the MonoBehaviour messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		/// <summary>Virtual seconds each frame advances Time by.</summary>
		public const float FrameStep = 1f / 60f;

		static readonly List<MonoBehaviour> s_Enabled = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();
		static readonly List<(Object obj, double time)> s_Destroy = new List<(Object, double)>();
		static readonly List<Invocation> s_Invokes = new List<Invocation>();
		static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
		static readonly object s_EndOfFrame = new object();

		class Invocation { public MonoBehaviour target; public string method; public double time; public float repeat; }

		/// <summary>Runs when Application.Quit is called (the player ends its loop).</summary>
		public static event Action quitRequested;
		public static bool IsQuitting { get; private set; }

		/// <summary>Whether asynchronous operations (web requests, scene loads, ...) are still pending.</summary>
		public static bool HasPendingOperations => s_Operations.Count > 0;

		internal static int MainThreadId { get; private set; } = System.Threading.Thread.CurrentThread.ManagedThreadId;

		/// <summary>Destroys every object, forgets all state and starts again with one empty scene and Time at zero;
		/// the player runs from playerFolder (Application.dataPath is below it; null: the folder of the executable).</summary>
		public static void Reset(string playerFolder = null)
		{
			MainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
			Application.PlayerFolder = playerFolder;
			foreach (GameObject go in GameObject.s_All.ToArray()) if (go.transform.parent == null) go.DestroyNow();
			foreach (ScriptableObject so in ScriptableObject.s_All.ToArray()) so.DestroyNow();
			GameObject.s_All.Clear();
			s_Enabled.Clear(); s_PendingStart.Clear(); s_Coroutines.Clear(); s_Operations.Clear(); s_Destroy.Clear(); s_Invokes.Clear();
			quitRequested = null;
			Application.ResetEvents();
			IsQuitting = false;
			Time.Reset();
			InputSystem.InputSystem.Reset();
			SceneManager.Reset();
		}

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count && !IsQuitting; i++) RunFrame();
		}

		public static void RunFrame()
		{
			// Time moves on by the fixed FrameStep each frame, whatever real time has passed,
			// unlike Unity, whose frame time is measured.
			Time.Advance(FrameStep);
			Application.DispatchPendingLogs();
			foreach (AsyncOperation op in s_Operations.ToArray())
				if (Guard(op.TryComplete, false)) s_Operations.Remove(op);
			RunStarts();
			// No FixedUpdate message is ever sent by this loop, unlike Unity, which calls
			// FixedUpdate on its own fixed timestep.
			foreach (MonoBehaviour mb in s_Enabled.ToArray())
				if (mb.m_OnEnabled && mb.m_Started) Send(mb, "Update");
			RunInvokes();
			ResumeCoroutines(false);
			RunStarts();
			foreach (MonoBehaviour mb in s_Enabled.ToArray())
				if (mb.m_OnEnabled && mb.m_Started) Send(mb, "LateUpdate");
			Guard(() => { UIElements.PlayerUICommands.Update(); return true; }, true);
			ResumeCoroutines(true);
			foreach (var d in s_Destroy.ToArray())
			{
				if (d.time > Time.timeAsDouble) continue;
				s_Destroy.Remove(d);
				if (d.obj) d.obj.DestroyNow();
			}
		}

		static void RunStarts()
		{
			while (s_PendingStart.Count > 0)
			{
				MonoBehaviour[] batch = s_PendingStart.ToArray();
				s_PendingStart.Clear();
				foreach (MonoBehaviour mb in batch)
				{
					if (mb.m_Started || !mb.m_OnEnabled) continue;
					mb.m_Started = true;
					object result = Send(mb, "Start");
					if (result is IEnumerator routine && mb.m_OnEnabled) mb.StartCoroutine(routine);
				}
			}
		}

		internal static void Quit()
		{
			if (IsQuitting) return;
			foreach (MonoBehaviour mb in s_Enabled.ToArray()) Send(mb, "OnApplicationQuit");
			IsQuitting = true;
			quitRequested?.Invoke();
		}

		#region Messages

		internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
		{
			var key = (type, name, parameterCount);
			if (s_Methods.TryGetValue(key, out MethodInfo m)) return m;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
			{
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == parameterCount && !x.IsGenericMethodDefinition);
				if (m != null) break;
			}
			return s_Methods[key] = m;
		}

		/// <summary>Sends a message (a method by name without parameters) the way Unity does; an exception is logged, not thrown.</summary>
		internal static object Send(Object target, string message)
		{
			MethodInfo m = FindMethod(target.GetType(), message, 0);
			if (m == null) return null;
			try { return m.Invoke(target, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
			return null;
		}

		internal static bool Invoke(MonoBehaviour target, string method, object value)
		{
			MethodInfo m = FindMethod(target.GetType(), method, 1);
			object[] args = new[] { value };
			if (m == null) { m = FindMethod(target.GetType(), method, 0); args = null; }
			if (m == null) return false;
			try { m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
			return true;
		}

		static T Guard<T>(Func<T> action, T onError)
		{
			try { return action(); }
			catch (Exception e) { Debug.LogException(e); return onError; }
		}

		internal static void RefreshTree(GameObject root)
		{
			foreach (Component c in root.m_Components.ToArray()) RefreshComponent(c);
			foreach (Transform child in root.transform.m_Children.ToArray()) RefreshTree(child.gameObject);
		}

		internal static void RefreshComponent(Component c)
		{
			if (!(c is MonoBehaviour mb) || mb.m_Destroyed || mb.m_GameObject.m_Suspended) return;
			bool active = mb.m_GameObject.activeInHierarchy;
			if (active && !mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Send(mb, "Awake");
				if (mb.m_Destroyed) return;
				active = mb.m_GameObject.activeInHierarchy;
			}
			bool enable = active && mb.m_Enabled;
			if (enable && !mb.m_OnEnabled)
			{
				mb.m_OnEnabled = true;
				s_Enabled.Add(mb);
				Send(mb, "OnEnable");
				if (!mb.m_Started) s_PendingStart.Add(mb);
			}
			else if (!enable && mb.m_OnEnabled)
			{
				mb.m_OnEnabled = false;
				s_Enabled.Remove(mb);
				Send(mb, "OnDisable");
			}
			if (!active) mb.StopAllCoroutines();
		}

		internal static void ComponentDestroyed(Component c)
		{
			if (!(c is MonoBehaviour mb)) return;
			if (mb.m_OnEnabled)
			{
				mb.m_OnEnabled = false;
				s_Enabled.Remove(mb);
				Send(mb, "OnDisable");
			}
			mb.StopAllCoroutines();
			if (mb.m_Awoken) Send(mb, "OnDestroy");
			s_PendingStart.Remove(mb);
			CancelInvoke(mb, null);
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			if (obj is Component || obj is GameObject || delay > 0) s_Destroy.Add((obj, Time.timeAsDouble + delay));
			else obj.DestroyNow();
		}

		internal static void AddOperation(AsyncOperation op) => s_Operations.Add(op);

		#endregion

		#region Invoke

		internal static void ScheduleInvoke(MonoBehaviour target, string method, float time, float repeat) =>
			s_Invokes.Add(new Invocation { target = target, method = method, time = Time.timeAsDouble + time, repeat = repeat });
		internal static void CancelInvoke(MonoBehaviour target, string method) => s_Invokes.RemoveAll(i => i.target == (object)target && (method == null || i.method == method));
		internal static bool IsInvoking(MonoBehaviour target, string method) => s_Invokes.Any(i => i.target == (object)target && (method == null || i.method == method));

		static void RunInvokes()
		{
			foreach (Invocation i in s_Invokes.ToArray())
			{
				if (i.time > Time.timeAsDouble) continue;
				if (!i.target) { s_Invokes.Remove(i); continue; }
				if (i.repeat > 0) i.time += i.repeat; else s_Invokes.Remove(i);
				if (i.target.isActiveAndEnabled) Send(i.target, i.method);
			}
		}

		#endregion

		#region Coroutines

		internal static void StartCoroutine(Coroutine c)
		{
			s_Coroutines.Add(c);
			Step(c);
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Done) { s_Coroutines.Remove(c); continue; }
				if (c.m_LastFrame == Time.frameCount && !endOfFrame) continue;
				bool ready = c.m_Wait switch
				{
					null => !endOfFrame,
					WaitForSeconds _ => !endOfFrame && Time.timeAsDouble >= c.m_WaitUntil,
					Coroutine other => other.m_Done,
					AsyncOperation op => op.isDone,
					_ => endOfFrame && c.m_Wait == s_EndOfFrame,
				};
				if (ready) Step(c);
				if (c.m_Done) s_Coroutines.Remove(c);
			}
		}

		static void Step(Coroutine c)
		{
			c.m_LastFrame = Time.frameCount;
			c.m_Wait = null;
			// The guard caps one resume at 100000 steps; when it runs out, the coroutine keeps an
			// empty wait and resumes on a later frame. Unity has no such cap.
			for (int guard = 0; guard < 100000; guard++)
			{
				if (c.m_Done) return;
				if (c.m_Stack.Count == 0) { c.Stop(); return; }
				IEnumerator top = c.m_Stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e, c.m_Owner);
					c.Stop();
					return;
				}
				if (c.m_Done) return;
				if (!moved) { c.m_Stack.Pop(); continue; }
				switch (top.Current)
				{
					case null: return;
					case WaitForSeconds w: c.m_Wait = w; c.m_WaitUntil = Time.timeAsDouble + w.m_Seconds; return;
					case WaitForEndOfFrame _: c.m_Wait = s_EndOfFrame; return;
					case Coroutine other: if (other.m_Done) continue; c.m_Wait = other; return;
					case AsyncOperation op: if (op.isDone) continue; c.m_Wait = op; return;
					case IEnumerator nested: c.m_Stack.Push(nested); continue;
					default: return;
				}
			}
		}

		#endregion
	}

	/// <summary>Copies fields as Unity's serializer does when it clones objects: public or [SerializeField] fields, deep copies of
	/// serializable values and collections, references to cloned objects remapped to their clones.</summary>
	internal static class FieldCopier
	{
		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
		static readonly Assembly s_Engine = typeof(Object).Assembly;

		internal static FieldInfo[] SerializedFields(Type type)
		{
			if (s_Fields.TryGetValue(type, out FieldInfo[] fields)) return fields;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (t.Assembly == s_Engine) { list.Add(f); continue; }
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) list.Add(f);
				}
			return s_Fields[type] = list.ToArray();
		}

		internal static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
		{
			foreach (FieldInfo f in SerializedFields(source.GetType()))
				f.SetValue(target, Copy(f.GetValue(source), map, depth, f.DeclaringType.Assembly == s_Engine));
		}

		static object Copy(object value, Dictionary<Object, Object> map, int depth, bool engineField)
		{
			switch (value)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out Object clone) ? clone : o;
				case string _: return value;
			}
			Type type = value.GetType();
			if (type.IsPrimitive || type.IsEnum || depth > 10) return value;
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map, depth + 1, engineField), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) list.Add(Copy(item, map, depth + 1, engineField));
				return list;
			}
			// Here a reference-type field whose class lacks [Serializable] (a Dictionary, say) is
			// returned as is, so the original and the clone share one instance. Unity does not
			// serialize such a field, so its clone keeps whatever its own initializer set.
			if (engineField || type.IsValueType || !type.IsDefined(typeof(SerializableAttribute), false)) return value;
			object target;
			try { target = Activator.CreateInstance(type, true); }
			catch (MissingMethodException) { target = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type); }
			CopyFields(value, target, map, depth + 1);
			return target;
		}
	}
}
