// Stand-in for UnityEngine.SceneManagement (Unity engine; see README "Stand-ins"): scenes held in memory. There are no
// scene files: loading a scene by name creates it empty (the program builds its content in code), additively or alone.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene : IEquatable<Scene>
	{
		internal class SceneData
		{
			public string name;
			public bool isLoaded;
			public readonly List<Transform> roots = new List<Transform>();
		}

		static readonly List<SceneData> s_Data = new List<SceneData>();
		readonly int m_Handle;

		internal Scene(int handle) { m_Handle = handle; }
		internal static Scene Create(string name)
		{
			s_Data.Add(new SceneData { name = name, isLoaded = true });
			return new Scene(s_Data.Count);
		}
		internal static void ResetAll() { s_Data.Clear(); }

		internal SceneData Data => m_Handle > 0 && m_Handle <= s_Data.Count ? s_Data[m_Handle - 1] : throw new ArgumentException("Invalid scene handle");
		public int handle => m_Handle;
		public string name { get => IsValid() ? Data.name : null; set => Data.name = value; }
		/// <summary>
		/// Gives the scene's name here; Unity gives the asset path of the scene file.
		/// </summary>
		public string path => IsValid() ? Data.name : "";
		/// <summary>
		/// Always -1 in this stub; Unity gives the scene's index in Build Settings when it is
		/// listed there.
		/// </summary>
		public int buildIndex => -1;
		public bool isLoaded => IsValid() && Data.isLoaded;
		public bool isDirty => false;
		public int rootCount => IsValid() ? Data.roots.Count : 0;
		public bool IsValid() => m_Handle > 0 && m_Handle <= s_Data.Count && s_Data[m_Handle - 1].isLoaded;
		public GameObject[] GetRootGameObjects() => IsValid() ? Data.roots.Select(t => t.gameObject).ToArray() : new GameObject[0];
		public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }

		public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
		public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
		public bool Equals(Scene other) => m_Handle == other.m_Handle;
		public override bool Equals(object other) => other is Scene s && Equals(s);
		public override int GetHashCode() => m_Handle;
	}

	public static class SceneManager
	{
		static Scene s_Active;
		static Scene s_DontDestroy;
		static readonly List<Scene> s_Loaded = new List<Scene>();

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;
		public static event UnityAction<Scene, Scene> activeSceneChanged;

		public static int sceneCount => s_Loaded.Count;
		/// <summary>
		/// Always 0 here; Unity counts the scenes in Build Settings.
		/// </summary>
		public static int sceneCountInBuildSettings => 0;

		internal static Scene DontDestroyOnLoadScene
		{
			get
			{
				if (!s_DontDestroy.IsValid()) s_DontDestroy = Scene.Create("DontDestroyOnLoad");
				return s_DontDestroy;
			}
		}

		/// <summary>Forgets every scene (the player starts each run with one empty scene).</summary>
		internal static void Reset()
		{
			Scene.ResetAll();
			s_Loaded.Clear();
			s_DontDestroy = default;
			sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
			s_Active = Scene.Create("Main");
			s_Loaded.Add(s_Active);
		}

		public static Scene GetActiveScene()
		{
			if (!s_Active.IsValid()) { if (s_Loaded.Count == 0) Reset(); else s_Active = s_Loaded[0]; }
			return s_Active;
		}
		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.IsValid()) throw new ArgumentException("SceneManager.SetActiveScene failed; invalid scene");
			Scene old = s_Active;
			s_Active = scene;
			activeSceneChanged?.Invoke(old, scene);
			return true;
		}
		public static Scene GetSceneAt(int index) => s_Loaded[index];
		public static Scene GetSceneByName(string name) => s_Loaded.FirstOrDefault(s => s.name == name || s.path == name);
		public static Scene GetSceneByPath(string scenePath) => GetSceneByName(scenePath);
		public static Scene CreateScene(string sceneName)
		{
			if (GetSceneByName(sceneName).IsValid()) throw new ArgumentException($"A scene named '{sceneName}' already exists");
			Scene s = Scene.Create(sceneName);
			s_Loaded.Add(s);
			return s;
		}
		public static void MoveGameObjectToScene(GameObject go, Scene scene)
		{
			if (go.transform.parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
			go.MoveToScene(scene);
		}

		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		/// <summary>
		/// The scene is created at once, before this returns; Unity's LoadScene completes in the
		/// next frame.
		/// </summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode) => Load(sceneName, mode);
		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			var op = new AsyncOperation();
			op.Begin(() => op.allowSceneActivation, () => Load(sceneName, mode));
			return op;
		}

		static void Load(string sceneName, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
				foreach (Scene s in s_Loaded.ToArray()) Unload(s);
			Scene scene = Scene.Create(sceneName);
			s_Loaded.Add(scene);
			if (mode == LoadSceneMode.Single || !s_Active.IsValid()) s_Active = scene;
			sceneLoaded?.Invoke(scene, mode);
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			if (!scene.IsValid()) return null;
			var op = new AsyncOperation();
			op.Begin(() => true, () => Unload(scene));
			return op;
		}

		static void Unload(Scene scene)
		{
			foreach (GameObject go in scene.GetRootGameObjects()) go.DestroyNow();
			scene.Data.isLoaded = false;
			s_Loaded.Remove(scene);
			if (s_Active == scene) s_Active = s_Loaded.FirstOrDefault();
			sceneUnloaded?.Invoke(scene);
		}
	}
}
