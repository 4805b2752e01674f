// Stand-in for UnityEngine.Object (Unity engine; see README "Stand-ins"): identity, the destroyed-equals-null rule,
// Instantiate (clones a GameObject tree with its components as Unity's serializer would), Destroy at the end of the frame, Find*.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public enum FindObjectsInactive { Exclude, Include }
	public enum FindObjectsSortMode { None, InstanceID }

	public class Object
	{
		static int s_NextInstanceId;
		readonly int m_InstanceID = System.Threading.Interlocked.Decrement(ref s_NextInstanceId);
		// engine state is kept in properties: reflection over a component's fields (DataComponentBaseExtensions.CopyFrom)
		// sees only the script's own fields, as in Unity, where this state is native
		internal string m_Name { get; set; } = "";
		internal bool m_Destroyed { get; set; }

		public HideFlags hideFlags { get; set; }

		public string name
		{
			get => this is Component c ? c.gameObject.m_Name : m_Name;
			set { if (this is Component c) c.gameObject.m_Name = value ?? ""; else m_Name = value ?? ""; }
		}

		public int GetInstanceID() => m_InstanceID;
		public override int GetHashCode() => m_InstanceID;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Destroyed;
		public override string ToString() => m_Destroyed ? "null" : $"{name} ({GetType().FullName})";

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;
		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x), yNull = IsNull(y);
			if (xNull || yNull) return xNull && yNull;
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) => !(x == y);
		public static implicit operator bool(Object exists) => !IsNull(exists);

		#region Instantiate

		public static Object Instantiate(Object original) => CloneAndPlace(original, null, false, null, null);
		public static Object Instantiate(Object original, Transform parent) => CloneAndPlace(original, parent, false, null, null);
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => CloneAndPlace(original, parent, instantiateInWorldSpace, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => CloneAndPlace(original, null, true, position, rotation);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => CloneAndPlace(original, parent, true, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)CloneAndPlace(original, null, false, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)CloneAndPlace(original, parent, false, null, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)CloneAndPlace(original, parent, worldPositionStays, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)CloneAndPlace(original, null, true, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)CloneAndPlace(original, parent, true, position, rotation);

		static Object CloneAndPlace(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceObject = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceObject == null)
			{
				Object copy = original.CloneObject();
				copy.m_Name = original.m_Name + "(Clone)";
				if (copy is ScriptableObject so) so.Created();
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject clone = CloneTree(sourceObject, map);
			clone.m_Name = sourceObject.m_Name + "(Clone)";
			foreach (var pair in map)
				if (pair.Key is Component c && !(c is Transform))
					FieldCopier.CopyFields(c, pair.Value, map);
			Transform t = clone.transform;
			if (parent != null) t.SetParent(parent, worldSpace && position == null);
			if (position != null) { t.position = position.Value; t.rotation = rotation.Value; }
			clone.Activate();
			return original is Component comp ? map[comp] : clone;
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			var clone = new GameObject(source.m_Name, source);
			clone.layer = source.layer;
			clone.tag = source.tag;
			clone.hideFlags = source.hideFlags;
			map[source] = clone;
			Transform st = source.transform, ct = clone.transform;
			ct.localPosition = st.localPosition; ct.localRotation = st.localRotation; ct.localScale = st.localScale;
			map[st] = ct;
			foreach (Component c in source.m_Components)
			{
				if (c is Transform) continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				clone.AttachComponent(cc);
				if (c is Behaviour b) ((Behaviour)cc).m_Enabled = b.m_Enabled;
				map[c] = cc;
			}
			foreach (Transform child in st.m_Children.ToArray())
				CloneTree(child.gameObject, map).transform.SetParentRaw(ct);
			return clone;
		}

		/// <summary>Copy of a non-scene object (assets such as textures, materials, meshes, scriptable objects).</summary>
		internal protected virtual Object CloneObject()
		{
			Object copy = (Object)Activator.CreateInstance(GetType(), true);
			FieldCopier.CopyFields(this, copy, new Dictionary<Object, Object> { { this, copy } });
			return copy;
		}

		#endregion

		#region Destroy

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			PlayerLoop.ScheduleDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
		/// <summary>
		/// allowDestroyingAssets is ignored in this stub, which destroys the object whatever it is;
		/// Unity refuses to destroy an asset unless this argument is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			obj.DestroyNow();
		}

		internal virtual void DestroyNow() { m_Destroyed = true; }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			// This stub moves the root of the hierarchy even when target sits under a parent;
			// Unity only honours DontDestroyOnLoad for a root GameObject or a component on one,
			// and warns otherwise.
			go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyOnLoadScene);
		}

		#endregion

		#region Find

		internal static IEnumerable<Object> AllObjects(Type type, bool includeInactive)
		{
			if (typeof(Component).IsAssignableFrom(type) || typeof(GameObject).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object))
			{
				foreach (GameObject go in GameObject.s_All.ToArray())
				{
					if (go.m_Destroyed || !go.scene.isLoaded || (!includeInactive && !go.activeInHierarchy)) continue;
					if (type.IsInstanceOfType(go)) yield return go;
					foreach (Component c in go.m_Components.ToArray())
						if (type.IsInstanceOfType(c) && !c.m_Destroyed) yield return c;
				}
			}
			if (type.IsAssignableFrom(typeof(ScriptableObject)) || typeof(ScriptableObject).IsAssignableFrom(type) || type.IsInterface)
				foreach (ScriptableObject so in ScriptableObject.s_All.ToArray())
					if (type.IsInstanceOfType(so) && !so.m_Destroyed) yield return so;
		}

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
		public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
		public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
		public static Object FindObjectOfType(Type type, bool includeInactive) => AllObjects(type, includeInactive).FirstOrDefault();
		public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();
		public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => FindObjectOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
		public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();
		public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => FindObjectOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
		public static Object FindAnyObjectByType(Type type) => FindObjectOfType(type);
		public static Object FindFirstObjectByType(Type type) => FindObjectOfType(type);
		public static T[] FindObjectsOfType<T>() where T : Object => AllObjects(typeof(T), false).Cast<T>().ToArray();
		public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => AllObjects(typeof(T), includeInactive).Cast<T>().ToArray();
		public static Object[] FindObjectsOfType(Type type) => AllObjects(type, false).ToArray();
		public static Object[] FindObjectsOfType(Type type, bool includeInactive) => AllObjects(type, includeInactive).ToArray();
		/// <summary>
		/// sortMode is ignored here, and so are the other FindObjectsByType overloads' sort modes,
		/// so results always come in the scan order of AllObjects; in Unity,
		/// FindObjectsSortMode.InstanceID sorts the result by instance ID.
		/// </summary>
		public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>();
		public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
		public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode) => FindObjectsOfType(type);

		#endregion
	}
}
