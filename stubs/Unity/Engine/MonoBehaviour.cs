// Stand-in for UnityEngine.MonoBehaviour, ScriptableObject, coroutines and yield instructions (Unity engine; see README
// "Stand-ins"). The messages (Awake, OnEnable, Start, Update, ...) are sent by PlayerLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken { get; set; }
		internal bool m_OnEnabled { get; set; }
		internal bool m_Started { get; set; }
		internal List<Coroutine> m_Coroutines { get; } = new List<Coroutine>();

		public bool useGUILayout { get; set; } = true;

		public Coroutine StartCoroutine(IEnumerator routine) => StartCoroutine(routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var method = PlayerLoop.FindMethod(GetType(), methodName, value == null ? 0 : 1);
			if (method == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
			return StartCoroutine((IEnumerator)method.Invoke(this, value == null ? null : new[] { value }), methodName);
		}
		Coroutine StartCoroutine(IEnumerator routine, string methodName)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (m_GameObject == null || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine, methodName);
			m_Coroutines.Add(c);
			PlayerLoop.StartCoroutine(c);
			return c;
		}

		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in m_Coroutines.Where(c => c.m_Root == routine).ToArray()) c.Stop(); }
		public void StopCoroutine(string methodName) { foreach (Coroutine c in m_Coroutines.Where(c => c.m_MethodName == methodName).ToArray()) c.Stop(); }
		public void StopAllCoroutines() { foreach (Coroutine c in m_Coroutines.ToArray()) c.Stop(); }

		public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);
		public void InvokeRepeating(string methodName, float time, float repeatRate) => PlayerLoop.ScheduleInvoke(this, methodName, time, repeatRate);
		public void CancelInvoke() => PlayerLoop.CancelInvoke(this, null);
		public void CancelInvoke(string methodName) => PlayerLoop.CancelInvoke(this, methodName);
		public bool IsInvoking(string methodName) => PlayerLoop.IsInvoking(this, methodName);

		public static void print(object message) => Debug.Log(message);
	}

	public class ScriptableObject : Object
	{
		internal static readonly List<ScriptableObject> s_All = new List<ScriptableObject>();

		public ScriptableObject() { s_All.Add(this); }

		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.Created();
			return so;
		}
		/// <summary>
		/// When no loaded type has that name, First throws InvalidOperationException in this stub,
		/// while Unity logs an error and returns null.
		/// </summary>
		public static ScriptableObject CreateInstance(string className) =>
			CreateInstance(AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } }).First(t => t.Name == className));

		internal void Created()
		{
			PlayerLoop.Send(this, "Awake");
			PlayerLoop.Send(this, "OnEnable");
		}

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			PlayerLoop.Send(this, "OnDisable");
			PlayerLoop.Send(this, "OnDestroy");
			m_Destroyed = true;
			s_All.Remove(this);
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Root;
		internal readonly string m_MethodName;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Wait;
		internal double m_WaitUntil;
		internal int m_LastFrame = -1;
		internal bool m_Done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			m_Owner = owner; m_Root = routine; m_MethodName = methodName;
			m_Stack.Push(routine);
		}

		internal void Stop()
		{
			m_Done = true;
			m_Stack.Clear();
			m_Owner.m_Coroutines.Remove(this);
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		double m_WaitUntil = -1;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (m_WaitUntil < 0) m_WaitUntil = Time.realtimeSinceStartupAsDouble + waitTime;
				bool wait = Time.realtimeSinceStartupAsDouble < m_WaitUntil;
				if (!wait) m_WaitUntil = -1;
				return wait;
			}
		}
		public override void Reset() { m_WaitUntil = -1; }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => !m_Predicate();
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => m_Predicate();
	}

	/// <summary>An operation that finishes on a later frame: scene loads, web requests, resource loads.</summary>
	public class AsyncOperation : YieldInstruction
	{
		Func<bool> m_Ready;
		Action m_Finish;
		Action<AsyncOperation> m_Completed;

		public bool isDone { get; private set; }
		public virtual float progress { get; internal set; }
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;

		public event Action<AsyncOperation> completed
		{
			add { if (isDone) value(this); else m_Completed += value; }
			remove { m_Completed -= value; }
		}

		/// <summary>Starts the operation: it completes (runs finish, then the completed callbacks) on the first frame on which ready answers true.</summary>
		internal void Begin(Func<bool> ready, Action finish)
		{
			m_Ready = ready; m_Finish = finish;
			PlayerLoop.AddOperation(this);
		}

		internal bool TryComplete()
		{
			if (isDone) return true;
			if (!m_Ready()) return false;
			try { m_Finish?.Invoke(); }
			finally
			{
				isDone = true;
				progress = 1f;
			}
			m_Completed?.Invoke(this);
			return true;
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;
		public Object asset => m_Asset;
	}
}
