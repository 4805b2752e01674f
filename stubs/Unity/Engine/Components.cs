// Stand-in for Unity's scene components (Unity engine; see README "Stand-ins"): renderers, mesh filters, colliders, rigid
// bodies, cameras and lights keep their data and state; nothing is drawn and no physics runs.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
	public enum IndexFormat { UInt16, UInt32 }
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
	public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
	public enum DefaultReflectionMode { Skybox, Custom }
}

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_SharedMaterials = new Material[0];
		bool m_Instanced;

		public bool enabled { get; set; } = true;
		/// <summary>
		/// Here visible means enabled on an active object. Unity's isVisible is true only when the
		/// renderer has to be drawn by some camera, shadow passes included.
		/// </summary>
		public bool isVisible => enabled && gameObject.activeInHierarchy;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public int sortingOrder { get; set; }
		public int renderingLayerMask { get; set; } = 1;

		public Material sharedMaterial
		{
			get => m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null;
			set { if (m_SharedMaterials.Length == 0) m_SharedMaterials = new Material[1]; m_SharedMaterials[0] = value; m_Instanced = false; }
		}
		public Material[] sharedMaterials { get => (Material[])m_SharedMaterials.Clone(); set { m_SharedMaterials = (Material[])(value ?? new Material[0]).Clone(); m_Instanced = false; } }
		/// <summary>As in Unity, reading material(s) gives this renderer its own copies of the shared materials.</summary>
		public Material material { get { Instance(); return sharedMaterial; } set => sharedMaterial = value; }
		public Material[] materials { get { Instance(); return sharedMaterials; } set => sharedMaterials = value; }

		void Instance()
		{
			if (m_Instanced) return;
			m_SharedMaterials = m_SharedMaterials.Select(m => m ? new Material(m) { name = m.name + " (Instance)" } : m).ToArray();
			m_Instanced = true;
		}

		public Bounds bounds
		{
			get
			{
				Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
				if (mesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds local = mesh.bounds;
				var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) * 2 - 1, ((i >> 1) & 1) * 2 - 1, ((i >> 2) & 1) * 2 - 1))));
				return b;
			}
		}
		public Bounds localBounds => GetComponent<MeshFilter>()?.sharedMesh?.bounds ?? new Bounds();
	}

	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } }
	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[0];
		public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, value); }
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public bool useWorldSpace { get; set; } = true;
		public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
		public Vector3 GetPosition(int index) => m_Positions[index];
		public void SetPositions(Vector3[] positions) => m_Positions = (Vector3[])positions.Clone();
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_Mesh;
		bool m_Instanced;
		public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Instanced = false; } }
		/// <summary>As in Unity, reading mesh gives this filter its own copy of the shared mesh.</summary>
		public Mesh mesh
		{
			get
			{
				if (!m_Instanced && m_Mesh != null) { m_Mesh = Instantiate(m_Mesh); m_Mesh.name = m_Mesh.name.Replace("(Clone)", " Instance"); }
				m_Instanced = true;
				return m_Mesh;
			}
			set { m_Mesh = value; m_Instanced = true; }
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
		public Vector3 ClosestPoint(Vector3 position)
		{
			Bounds b = bounds;
			return Vector3.Max(b.min, Vector3.Min(b.max, position));
		}
		protected Bounds WorldBounds(Vector3 center, Vector3 size)
		{
			var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
			Vector3 e = size * 0.5f;
			for (int i = 0; i < 8; i++)
				b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(e, new Vector3((i & 1) * 2 - 1, ((i >> 1) & 1) * 2 - 1, ((i >> 2) & 1) * 2 - 1))));
			return b;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds => WorldBounds(center, size);
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public override Bounds bounds => WorldBounds(center, Vector3.one * radius * 2f);
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;
		public override Bounds bounds
		{
			get { Vector3 s = Vector3.one * radius * 2f; s[direction] = Mathf.Max(height, radius * 2f); return WorldBounds(center, s); }
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		public bool convex { get; set; }
		public override Bounds bounds => sharedMesh != null ? WorldBounds(sharedMesh.bounds.center, sharedMesh.bounds.size) : base.bounds;
	}

	public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
	public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
	[Flags] public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public class Rigidbody : Component
	{
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public RigidbodyInterpolation interpolation { get; set; }
		public CollisionDetectionMode collisionDetectionMode { get; set; }
		public RigidbodyConstraints constraints { get; set; }
		public Vector3 position { get => transform.position; set => transform.position = value; }
		public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
		public void MovePosition(Vector3 position) => transform.position = position;
		public void MoveRotation(Quaternion rot) => transform.rotation = rot;
		/// <summary>
		/// Only Impulse and VelocityChange change velocity here, and they do so at once. Force and
		/// Acceleration, which Unity applies over the next physics step, do nothing. With a mass of
		/// 2, an Impulse of (4,0,0) adds (2,0,0) to velocity.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (mode == ForceMode.VelocityChange) velocity += force; else if (mode == ForceMode.Impulse) velocity += force / mass; }
		public void Sleep() { }
		public void WakeUp() { }
	}

	public struct Ray
	{
		Vector3 m_Direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; m_Direction = direction.normalized; }
		public Vector3 origin { get; set; }
		public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
		public Vector3 GetPoint(float distance) => origin + m_Direction * distance;
		public override string ToString() => $"Origin: {origin}, Dir: {direction}";
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform => collider?.transform;
		public Rigidbody rigidbody => collider?.attachedRigidbody;
	}

	public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

	/// <summary>No simulation runs; ray casts test the rays against the colliders' world bounds.</summary>
	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
		public static bool queriesHitTriggers { get; set; } = true;

		public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask, query);
			hitInfo = hits.FirstOrDefault();
			return hits.Length > 0;
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
			Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
			Raycast(new Ray(origin, direction), out _, maxDistance, layerMask);
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				if (c.isTrigger && (query == QueryTriggerInteraction.Ignore || (query == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers))) continue;
				if (IntersectBounds(ray, c.bounds, out float distance, out Vector3 normal) && distance <= maxDistance)
					hits.Add(new RaycastHit { collider = c, distance = distance, point = ray.GetPoint(distance), normal = normal });
			}
			// Hits come sorted nearest first here; Unity's RaycastAll gives them in no set order.
			return hits.OrderBy(h => h.distance).ToArray();
		}

		static bool IntersectBounds(Ray ray, Bounds b, out float distance, out Vector3 normal)
		{
			// tMin starts at 0, so a ray that starts inside a box hits it at distance 0 with a
			// zero normal. A box wholly behind the origin gives tMax below 0 and no hit. Unity's
			// ray casts don't report colliders whose surface encloses the origin.
			float tMin = 0f, tMax = float.PositiveInfinity;
			normal = Vector3.zero; distance = 0f;
			for (int axis = 0; axis < 3; axis++)
			{
				float o = ray.origin[axis], d = ray.direction[axis], min = b.min[axis], max = b.max[axis];
				if (Mathf.Abs(d) < 1e-8f) { if (o < min || o > max) return false; continue; }
				float t1 = (min - o) / d, t2 = (max - o) / d;
				float sign = -1f;
				if (t1 > t2) { (t1, t2) = (t2, t1); sign = 1f; }
				if (t1 > tMin) { tMin = t1; normal = Vector3.zero; normal[axis] = sign; }
				tMax = Mathf.Min(tMax, t2);
				if (tMin > tMax) return false;
			}
			distance = tMin;
			return true;
		}
	}

	public struct LayerMask
	{
		static readonly string[] s_Names = new string[32];
		int m_Mask;

		static LayerMask()
		{
			s_Names[0] = "Default"; s_Names[1] = "TransparentFX"; s_Names[2] = "Ignore Raycast"; s_Names[4] = "Water"; s_Names[5] = "UI";
		}

		public int value { get => m_Mask; set => m_Mask = value; }
		public static implicit operator int(LayerMask mask) => mask.m_Mask;
		public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

		/// <summary>The built-in layers, then each project layer on first use in a free slot from 8 (the project's layer settings are not part of the code).</summary>
		public static int NameToLayer(string layerName)
		{
			lock (s_Names)
			{
				int i = Array.IndexOf(s_Names, layerName);
				if (i >= 0 || string.IsNullOrEmpty(layerName)) return i;
				for (i = 8; i < 32; i++) if (s_Names[i] == null) { s_Names[i] = layerName; return i; }
				return -1;
			}
		}
		public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_Names[layer] ?? "" : "";
		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
			return mask;
		}
	}

	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
		public static Camera current => main;
		public static Camera[] allCameras => FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
		public static int allCamerasCount => allCameras.Length;

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
		public RenderTexture targetTexture { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
		public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
		public float aspect => (float)pixelWidth / pixelHeight;
		public bool allowHDR { get; set; } = true;
		public bool allowMSAA { get; set; } = true;

		/// <summary>Nothing is drawn: the target texture is cleared to the background colour (or left as it is).</summary>
		public void Render()
		{
			if (targetTexture == null || clearFlags == CameraClearFlags.Nothing || clearFlags == CameraClearFlags.Depth) return;
			// With Skybox set, the target is cleared to transparent black, since no skybox is
			// drawn here; Unity fills the target with the rendered scene.
			targetTexture.Clear(clearFlags == CameraClearFlags.SolidColor ? backgroundColor : Color.clear);
		}

		public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix;
		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (orthographic)
				{
					float h = orthographicSize, w = h * aspect;
					var o = Matrix4x4.identity;
					o.m00 = 1f / w; o.m11 = 1f / h; o.m22 = -2f / (farClipPlane - nearClipPlane); o.m23 = -(farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane);
					return o;
				}
				float f = 1f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
				var m = Matrix4x4.zero;
				m.m00 = f / aspect; m.m11 = f;
				m.m22 = -(farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane); m.m23 = -2f * farClipPlane * nearClipPlane / (farClipPlane - nearClipPlane);
				m.m32 = -1f;
				return m;
			}
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
			Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
			float w = clip.w == 0f ? 1f : clip.w;
			return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Ray r = ViewportPointToRay(position);
			float cos = Vector3.Dot(r.direction, transform.forward);
			return r.GetPoint(orthographic ? position.z : position.z / (cos == 0f ? 1f : cos));
		}
		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
		public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
		public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
		public Ray ViewportPointToRay(Vector3 pos)
		{
			// Rays start at the camera position, or on the camera's own plane when orthographic;
			// Unity's rays start on the near clip plane.
			if (orthographic)
			{
				float h = orthographicSize, w = h * aspect;
				return new Ray(transform.TransformPoint(new Vector3((pos.x * 2f - 1f) * w, (pos.y * 2f - 1f) * h, 0f)), transform.forward);
			}
			float t = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
			Vector3 dir = new Vector3((pos.x * 2f - 1f) * t * aspect, (pos.y * 2f - 1f) * t, 1f);
			return new Ray(transform.position, transform.TransformDirection(dir));
		}
		public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(ScreenToViewportPoint(pos));
	}

	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }
	public enum LightShadows { None, Hard, Soft }
	public enum LightRenderMode { Auto, ForcePixel, ForceVertex }

	public class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float bounceIntensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
		public float innerSpotAngle { get; set; } = 21.80208f;
		public LightShadows shadows { get; set; }
		public float shadowStrength { get; set; } = 1f;
		public float colorTemperature { get; set; } = 6570f;
		public bool useColorTemperature { get; set; }
		public LightRenderMode renderMode { get; set; }
		public int cullingMask { get; set; } = -1;
	}

	public static class RenderSettings
	{
		public static Material skybox { get; set; }
		public static Light sun { get; set; }
		public static AmbientMode ambientMode { get; set; }
		public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
		public static Color ambientSkyColor { get => ambientLight; set => ambientLight = value; }
		public static float ambientIntensity { get; set; } = 1f;
		public static float reflectionIntensity { get; set; } = 1f;
		public static DefaultReflectionMode defaultReflectionMode { get; set; }
		public static Cubemap customReflection { get; set; }
		public static bool fog { get; set; }
		public static Color fogColor { get; set; } = Color.gray;
		public static float fogDensity { get; set; } = 0.01f;
	}

	public static class DynamicGI
	{
		public static void UpdateEnvironment() { }
	}

	public struct RenderParams
	{
		public RenderParams(Material mat) { material = mat; layer = 0; camera = null; }
		public Material material { get; set; }
		public int layer { get; set; }
		public Camera camera { get; set; }
	}

	public static class Graphics
	{
		/// <summary>
		/// Draws nothing; Unity queues the mesh for rendering in the current frame.
		/// </summary>
		public static void RenderMesh(in RenderParams rparams, Mesh mesh, int submeshIndex, Matrix4x4 objectToWorld, Matrix4x4? prevObjectToWorld = null) { }
		public static void Blit(Texture source, RenderTexture dest)
		{
			// Only a Texture2D source is copied, sampled bilinearly at each destination pixel
			// centre, and any other source leaves dest as it was; Unity blits any texture on the
			// GPU. In Unity a null dest means the screen, while here it does nothing.
			if (dest == null || !(source is Texture2D src)) return;
			Texture2D px = dest.Pixels;
			for (int y = 0; y < px.height; y++)
				for (int x = 0; x < px.width; x++)
					px.SetPixel(x, y, src.GetPixelBilinear((x + 0.5f) / px.width, (y + 0.5f) / px.height));
		}
	}
}
