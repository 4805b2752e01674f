// Stand-ins for the smaller Unity packages the code uses (see README "Stand-ins"): TextMeshPro's alignment enums,
// the XR Interaction Toolkit sample's XRKnob and XRSlider (value, ranges and handle kept as data), URP's camera data,
// Unity.Profiling markers, Unity.Mathematics' float3, UnityEngine.Assertions, and the namespaces the code imports without using
// (UnityEngine.Serialization, .EventSystems, .UI, .Windows: one type each).
using System;
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
	public enum HorizontalAlignmentOptions { Left = 1, Center = 2, Right = 4, Justified = 8, Flush = 16, Geometry = 32 }
	public enum VerticalAlignmentOptions { Top = 256, Middle = 512, Bottom = 1024, Baseline = 2048, Geometry = 4096, Capline = 8192 }
}

namespace UnityEngine.XR.Content.Interaction
{
	/// <summary>A knob turned by XR hands: here it keeps its value (0..1), rotation range, increment and handle.</summary>
	public class XRKnob : MonoBehaviour
	{
		float m_Value;
		public float minAngle { get; private set; } = -90f;
		public float maxAngle { get; private set; } = 90f;
		public float angleIncrement { get; private set; }
		public Transform handle { get; private set; }
		public int interactionLayers { get; set; } = -1;
		public UnityEvent<float> onValueChange { get; } = new UnityEvent<float>();
		public float value
		{
			get => m_Value;
			set
			{
				m_Value = Mathf.Clamp01(value);
				if (handle != null) handle.localEulerAngles = new Vector3(0f, Mathf.Lerp(minAngle, maxAngle, m_Value), 0f);
				onValueChange.Invoke(m_Value);
			}
		}
		public void SetRotationRange(float min, float max) { minAngle = min; maxAngle = max; }
		public void SetAngleIncrement(float increment) => angleIncrement = increment;
		public void SetHandle(Transform t) => handle = t;
	}

	/// <summary>A slider moved by XR hands: here it keeps its value (0..1), position range, handle and colliders.</summary>
	public class XRSlider : MonoBehaviour
	{
		float m_Value = 0.5f;
		public float minPosition { get; private set; } = -0.5f;
		public float maxPosition { get; private set; } = 0.5f;
		public Transform handle { get; private set; }
		public Collider[] colliders { get; private set; } = new Collider[0];
		public int interactionLayers { get; set; } = -1;
		public UnityEvent<float> onValueChange { get; } = new UnityEvent<float>();
		public float value
		{
			get => m_Value;
			set
			{
				m_Value = Mathf.Clamp01(value);
				if (handle != null) { Vector3 p = handle.localPosition; p.z = Mathf.Lerp(minPosition, maxPosition, m_Value); handle.localPosition = p; }
				onValueChange.Invoke(m_Value);
			}
		}
		public void SetPositionRange(float min, float max) { minPosition = min; maxPosition = max; }
		public void SetHandle(Transform t) => handle = t;
		public void SetColliders(Collider[] c) => colliders = c ?? new Collider[0];
	}
}

namespace UnityEngine.Rendering.Universal
{
	public class UniversalAdditionalCameraData : MonoBehaviour
	{
		public int rendererIndex { get; private set; } = -1;
		public bool renderPostProcessing { get; set; }
		public void SetRenderer(int index) => rendererIndex = index;
	}
}

namespace Unity.Profiling
{
	public readonly struct ProfilerMarker
	{
		public ProfilerMarker(string name) { Name = name; }
		public string Name { get; }
		/// <summary>
		/// Begin, End and the scope returned by Auto do nothing in this stub; Unity's marker opens
		/// and closes a profiler sample.
		/// </summary>
		public void Begin() { }
		public void End() { }
		public AutoScope Auto() => default;
		public readonly struct AutoScope : IDisposable { public void Dispose() { } }
	}
}

namespace Unity.Mathematics
{
	[Serializable]
	public struct float3 : IEquatable<float3>
	{
		public float x, y, z;
		public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
		public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
		public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
		public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);
		public bool Equals(float3 other) => x == other.x && y == other.y && z == other.z;
		public override bool Equals(object o) => o is float3 f && Equals(f);
		public override int GetHashCode() => HashCode.Combine(x, y, z);
		public override string ToString() => $"float3({x}f, {y}f, {z}f)";
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : Attribute
	{
		public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
		public string oldName { get; }
	}
}

namespace UnityEngine.EventSystems
{
	/// <summary>The uGUI event system: the UI here is UI Toolkit's, so nothing sends events through it.</summary>
	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current { get; set; }
	}
}

namespace UnityEngine.UI
{
	/// <summary>uGUI canvas scaling: kept as data (the UI here is UI Toolkit's).</summary>
	public class CanvasScaler : MonoBehaviour
	{
		public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
	}
}

namespace UnityEngine.Windows
{
	public static class CrashReporting
	{
		public static string crashReportFolder => System.IO.Path.Combine(Application.temporaryCachePath, "Crashes");
	}
}

namespace UnityEngine.Assertions
{
	public class AssertionException : Exception
	{
		public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
	}

	public static class Assert
	{
		static void Fail(string message, string userMessage) => throw new AssertionException(message, userMessage);
		public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", message); }
		public static void IsFalse(bool condition, string message = null) { if (condition) Fail("Value was True", message); }
		public static void IsNull<T>(T value, string message = null) where T : class { if (!(value is Object o ? o == null : value == null)) Fail("Value was not Null", message); }
		public static void IsNotNull<T>(T value, string message = null) where T : class { if (value is Object o ? o == null : value == null) Fail("Value was Null", message); }
		public static void AreEqual<T>(T expected, T actual, string message = null) { if (!Equals(expected, actual)) Fail($"Values are not equal.\nExpected: {expected} == {actual}", message); }
		public static void AreNotEqual<T>(T expected, T actual, string message = null) { if (Equals(expected, actual)) Fail($"Values are equal.\nExpected: {expected} != {actual}", message); }
	}
}
