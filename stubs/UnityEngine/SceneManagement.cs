// Stand-in for UnityEngine.SceneManagement: unwritten scenes that load empty at the end of the frame.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0
	}

	internal sealed class SceneData
	{
		private static int s_NextHandle;
		public readonly int handle;
		public readonly string name;
		public readonly int buildIndex;
		public readonly List<GameObject> roots = new List<GameObject>();
		public bool isLoaded;

		public SceneData(string name, int buildIndex)
		{
			handle = ++s_NextHandle;
			this.name = name;
			this.buildIndex = buildIndex;
		}
	}

	public struct Scene : IEquatable<Scene>
	{
		internal readonly SceneData m_Data;

		internal Scene(SceneData data)
		{
			m_Data = data;
		}

		public int handle => m_Data?.handle ?? 0;

		public string name => m_Data?.name;

		public int buildIndex => m_Data?.buildIndex ?? -1;

		public bool Equals(Scene other)
		{
			return handle == other.handle;
		}

		public override bool Equals(object obj)
		{
			return obj is Scene other && Equals(other);
		}

		public override int GetHashCode()
		{
			return handle;
		}
	}

	public static class SceneUtility
	{
		internal static string PathOf(string sceneName)
		{
			// Paths are built from the scene name under Assets/Scenes, so a build scene stored in
			// another folder gets a path that differs from the one Unity reports.
			return "Assets/Scenes/" + sceneName + ".unity";
		}

		internal static string NameOf(string scenePath)
		{
			if (scenePath == null)
			{
				return null;
			}
			string[] parts = scenePath.Split('/', '\\');
			string last = parts[parts.Length - 1];
			return last.EndsWith(".unity") ? last.Substring(0, last.Length - 6) : last;
		}

		public static string GetScenePathByBuildIndex(int buildIndex)
		{
			List<string> scenes = EngineHost.BuildScenes;
			return buildIndex >= 0 && buildIndex < scenes.Count ? PathOf(scenes[buildIndex]) : string.Empty;
		}

		public static int GetBuildIndexByScenePath(string scenePath)
		{
			return EngineHost.BuildScenes.IndexOf(NameOf(scenePath));
		}
	}

	public static class SceneManager
	{
		internal static SceneData s_ActiveScene;
		internal static SceneData s_DontDestroyScene;
		internal static readonly List<SceneData> s_Scenes = new List<SceneData>();
		internal static readonly List<PendingLoad> s_PendingLoads = new List<PendingLoad>();

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;
		public static event UnityAction<Scene, Scene> activeSceneChanged;

		internal sealed class PendingLoad
		{
			public string name;
			public LoadSceneMode mode;
			public AsyncOperation operation;
		}

		public static int sceneCountInBuildSettings => EngineHost.BuildScenes.Count;

		internal static SceneData ActiveData
		{
			get
			{
				if (s_ActiveScene == null)
				{
					string first = EngineHost.BuildScenes.Count > 0 ? EngineHost.BuildScenes[0] : "Boot";
					s_ActiveScene = new SceneData(first, EngineHost.BuildScenes.IndexOf(first)) { isLoaded = true };
					s_Scenes.Add(s_ActiveScene);
				}
				return s_ActiveScene;
			}
		}

		internal static void RaiseSceneLoaded(SceneData data, LoadSceneMode mode)
		{
			EngineHost.Guard(() => sceneLoaded?.Invoke(new Scene(data), mode));
		}

		public static Scene GetActiveScene()
		{
			return new Scene(ActiveData);
		}

		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			// Any name is queued, even one missing from the build scenes, and it then loads as an
			// empty scene with build index -1. Unity logs an error for such a name and loads
			// nothing.
			Queue(SceneUtility.NameOf(sceneName), mode, null);
		}

		public static void LoadScene(int sceneBuildIndex)
		{
			LoadScene(sceneBuildIndex, LoadSceneMode.Single);
		}

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
		{
			string name = NameOfIndex(sceneBuildIndex);
			if (name != null)
			{
				Queue(name, mode, null);
			}
		}

		private static string NameOfIndex(int buildIndex)
		{
			List<string> scenes = EngineHost.BuildScenes;
			if (buildIndex < 0 || buildIndex >= scenes.Count)
			{
				Debug.LogError($"Scene with build index {buildIndex} couldn't be loaded because it is not in the build settings.");
				return null;
			}
			return scenes[buildIndex];
		}

		private static void Queue(string name, LoadSceneMode mode, AsyncOperation operation)
		{
			s_PendingLoads.Add(new PendingLoad { name = name, mode = mode, operation = operation });
		}

		internal static void MoveToDontDestroyOnLoad(GameObject root)
		{
			if (s_DontDestroyScene == null)
			{
				s_DontDestroyScene = new SceneData("DontDestroyOnLoad", -1) { isLoaded = true };
			}
			if (root.m_Scene == s_DontDestroyScene || root.m_IsTemplate)
			{
				return;
			}
			EngineHost.RemoveRoot(root);
			EngineHost.SetSceneOfTree(root, s_DontDestroyScene, false);
			EngineHost.AddRoot(root);
		}

		internal static void ProcessPendingLoads()
		{
			if (s_PendingLoads.Count == 0)
			{
				return;
			}
			List<PendingLoad> loads = new List<PendingLoad>(s_PendingLoads);
			s_PendingLoads.Clear();
			foreach (PendingLoad load in loads)
			{
				if (load.operation != null && !load.operation.allowSceneActivation)
				{
					s_PendingLoads.Add(load);
					continue;
				}
				Load(load);
			}
		}

		private static void Load(PendingLoad load)
		{
			SceneData previous = ActiveData;
			if (load.mode == LoadSceneMode.Single)
			{
				foreach (SceneData old in s_Scenes.ToArray())
				{
					Unload(old);
				}
			}
			SceneData scene = new SceneData(load.name, EngineHost.BuildScenes.IndexOf(load.name)) { isLoaded = true };
			s_Scenes.Add(scene);
			if (load.mode == LoadSceneMode.Single)
			{
				s_ActiveScene = scene;
				Time.s_LevelLoadTime = Time.s_Time;
				EngineHost.Guard(() => activeSceneChanged?.Invoke(new Scene(previous), new Scene(scene)));
			}
			EngineHost.BuildScene(scene);
			EngineHost.Guard(() => sceneLoaded?.Invoke(new Scene(scene), load.mode));
			load.operation?.SetDone();
		}

		private static void Unload(SceneData scene)
		{
			foreach (GameObject root in scene.roots.ToArray())
			{
				EngineHost.DestroyNow(root);
			}
			scene.roots.Clear();
			scene.isLoaded = false;
			s_Scenes.Remove(scene);
			EngineHost.Guard(() => sceneUnloaded?.Invoke(new Scene(scene)));
		}
	}
}
