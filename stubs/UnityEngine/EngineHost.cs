// Stand-in for the engine's player loop (not Unity API): boot, frame step, lifecycle messages, coroutines, destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// The host loop. Boot() runs the [RuntimeInitializeOnLoadMethod]s and loads the first scene;
	/// Step(seconds) runs one frame: Start, FixedUpdate + Physics.HostFixedStep (as many fixed steps as fit),
	/// Update, Invoke timers, coroutines, LateUpdate, WaitForEndOfFrame,
	/// pending destroys, pending scene loads.
	/// </summary>
	public static class EngineHost
	{
		private enum Phase
		{
			Fixed,
			Update,
			EndOfFrame
		}

		private sealed class Messages
		{
			public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;
			public int Order;
			public bool HasFrame => Start != null || FixedUpdate != null || Update != null || LateUpdate != null;
		}

		private sealed class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public double due;
			public float repeat;
			public bool done;
		}

		private sealed class PendingDestroy
		{
			public Object target;
			public double due;
		}

		private static readonly Dictionary<Type, Messages> s_Messages = new Dictionary<Type, Messages>();
		private static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
		private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		private static readonly List<Component> s_Behaviours = new List<Component>();
		private static readonly List<ScriptableObject> s_Scriptables = new List<ScriptableObject>();
		private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		private static readonly List<PendingDestroy> s_Destroys = new List<PendingDestroy>();
		private static List<(MethodInfo, RuntimeInitializeLoadType)> s_Initializers;
		private static int s_FixedSteps;
		private static bool s_Stepping;

		/// <summary>False once Application.Quit has run.</summary>
		public static bool Running = true;

		/// <summary>The build settings' scene names (index = buildIndex). Default: Resources/BuildScenes.json (a JSON array of names) or ["Boot"].</summary>
		public static List<string> BuildScenes = DefaultBuildScenes();

		/// <summary>Fills a scene when it loads (Boot's first scene or SceneManager.LoadScene), as Unity would load its objects.</summary>
		public static readonly Dictionary<string, Action<Scene>> SceneBuilders = new Dictionary<string, Action<Scene>>();

		/// <summary>Exceptions thrown by message methods, coroutines and invokes (logged and swallowed as Unity does).</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();

		private static List<string> DefaultBuildScenes()
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", "BuildScenes.json");
			if (File.Exists(file))
			{
				try
				{
					return JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(file));
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			return new List<string> { "Boot" };
		}

		// ---------------------------------------------------------------- boot, step, reset

		public static void Boot()
		{
			Running = true;
			List<(MethodInfo method, RuntimeInitializeLoadType type)> methods = s_Initializers ??= FindInitializers();
			RuntimeInitializeLoadType[] before =
			{
				RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
				RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad
			};
			foreach (RuntimeInitializeLoadType loadType in before)
			{
				RunInitializers(methods, loadType);
			}
			SceneData first = SceneManager.ActiveData;
			BuildScene(first);
			SceneManager.RaiseSceneLoaded(first, LoadSceneMode.Single);
			RunInitializers(methods, RuntimeInitializeLoadType.AfterSceneLoad);
		}

		private static void RunInitializers(List<(MethodInfo method, RuntimeInitializeLoadType type)> methods, RuntimeInitializeLoadType loadType)
		{
			foreach ((MethodInfo method, RuntimeInitializeLoadType type) in methods)
			{
				if (type == loadType)
				{
					Call(null, method, null);
				}
			}
		}

		private static List<(MethodInfo, RuntimeInitializeLoadType)> FindInitializers()
		{
			List<(MethodInfo, RuntimeInitializeLoadType)> result = new List<(MethodInfo, RuntimeInitializeLoadType)>();
			foreach ((MethodInfo method, RuntimeInitializeOnLoadMethodAttribute attribute) in MethodsWith<RuntimeInitializeOnLoadMethodAttribute>())
			{
				if (method.IsStatic && method.GetParameters().Length == 0 && !method.ContainsGenericParameters)
				{
					result.Add((method, attribute.loadType));
				}
			}
			// Unity sets no order within one load type; here it is by type name, so that the meta save
			// (MetaSaveFile.LoadSave) is read before the save slot that it names (SaveFile.InitializeSave).
			result.Sort((a, b) => string.CompareOrdinal(a.Item1.DeclaringType?.FullName, b.Item1.DeclaringType?.FullName));
			return result;
		}

		/// <summary>
		/// The methods (static and instance, of any access) declared in the game's assemblies that carry a T, each with its
		/// T: the lookup of [RuntimeInitializeOnLoadMethod]s here, and of the console's and Yarn's commands.
		/// </summary>
		internal static List<(MethodInfo method, T attribute)> MethodsWith<T>() where T : Attribute
		{
			List<(MethodInfo, T)> result = new List<(MethodInfo, T)>();
			foreach (Assembly assembly in GameAssemblies())
			{
				foreach (Type type in TypesOf(assembly))
				{
					foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						foreach (T attribute in method.GetCustomAttributes<T>())
						{
							result.Add((method, attribute));
						}
					}
				}
			}
			return result;
		}

		private static bool IsFrameworkName(string name)
		{
			return name.StartsWith("System") || name.StartsWith("Microsoft") || name.StartsWith("netstandard") || name.StartsWith("mscorlib") ||
				name.StartsWith("xunit") || name.StartsWith("Newtonsoft") || name.StartsWith("JetBrains") || name.StartsWith("testhost") ||
				name.StartsWith("NuGet") || name.StartsWith("WindowsBase");
		}

		private static List<Assembly> GameAssemblies()
		{
			Queue<Assembly> queue = new Queue<Assembly>();
			HashSet<string> seen = new HashSet<string>();
			List<Assembly> result = new List<Assembly>();
			Assembly entry = Assembly.GetEntryAssembly();
			if (entry != null)
			{
				queue.Enqueue(entry);
			}
			foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
			{
				queue.Enqueue(loaded);
			}
			while (queue.Count > 0)
			{
				Assembly assembly = queue.Dequeue();
				string name = assembly.GetName().Name ?? string.Empty;
				if (assembly.IsDynamic || IsFrameworkName(name) || !seen.Add(name))
				{
					continue;
				}
				result.Add(assembly);
				foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
				{
					if (reference.Name == null || IsFrameworkName(reference.Name) || seen.Contains(reference.Name))
					{
						continue;
					}
					try
					{
						queue.Enqueue(Assembly.Load(reference));
					}
					catch (Exception)
					{
					}
				}
			}
			return result;
		}

		private static Type[] TypesOf(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				List<Type> types = new List<Type>();
				foreach (Type type in e.Types)
				{
					if (type != null)
					{
						types.Add(type);
					}
				}
				return types.ToArray();
			}
		}

		internal static Type FindType(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			if (s_Types.TryGetValue(name, out Type cached))
			{
				return cached;
			}
			Type found = null;
			List<Assembly> assemblies = GameAssemblies();
			foreach (Assembly assembly in assemblies)
			{
				found = assembly.GetType(name, false);
				if (found != null)
				{
					break;
				}
			}
			if (found == null)
			{
				foreach (Assembly assembly in assemblies)
				{
					foreach (Type type in TypesOf(assembly))
					{
						if (type.Name == name)
						{
							found = type;
							break;
						}
					}
					if (found != null)
					{
						break;
					}
				}
			}
			if (found != null)
			{
				s_Types[name] = found;
			}
			return found;
		}

		/// <summary>Steps frames until the condition holds (true) or maxFrames have run (false).</summary>
		public static bool StepUntil(Func<bool> condition, int maxFrames = 600, float seconds = 1f / 60f)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition())
				{
					return true;
				}
				Step(seconds);
			}
			return condition();
		}

		public static void Step(float seconds = 1f / 60f)
		{
			if (s_Stepping)
			{
				throw new InvalidOperationException("EngineHost.Step called from inside a frame.");
			}
			s_Stepping = true;
			try
			{
				Frame(seconds);
			}
			finally
			{
				s_Stepping = false;
				Time.s_InFixedStep = false;
			}
		}

		private static void Frame(float seconds)
		{
			Time.s_FrameCount++;
			Time.s_UnscaledDeltaTime = seconds;
			Time.s_DeltaTime = seconds * Time.timeScale;
			Time.s_UnscaledTime += seconds;
			Time.s_Time += Time.s_DeltaTime;

			s_Behaviours.RemoveAll(c => c.m_Destroyed);
			Component[] behaviours = s_Behaviours.ToArray();
			foreach (Component component in behaviours)
			{
				if (!component.m_Started && component.m_EnableState && !component.m_Destroyed)
				{
					component.m_Started = true;
					MethodInfo start = MessagesOf(component.GetType()).Start;
					if (start != null)
					{
						object result = Call(component, start, null);
						if (result is IEnumerator routine && component is MonoBehaviour behaviour && !behaviour.m_Destroyed && behaviour.gameObject.activeInHierarchy)
						{
							StartCoroutine(behaviour, routine, start.Name);
						}
					}
				}
			}

			float fixedStep = Time.fixedDeltaTime;
			// Runs every fixed step that fits into the elapsed time, however many that is. Unity
			// stops catching up once Time.maximumDeltaTime worth of fixed steps have run in one
			// frame.
			while (Time.s_FixedTime + fixedStep <= Time.s_Time + 1e-7)
			{
				Time.s_FixedTime += fixedStep;
				Time.s_InFixedStep = true;
				foreach (Component component in behaviours)
				{
					MethodInfo fixedUpdate = MessagesOf(component.GetType()).FixedUpdate;
					if (fixedUpdate != null && component.m_Started && component.m_EnableState && !component.m_Destroyed)
					{
						Call(component, fixedUpdate, null);
					}
				}
				Physics.HostFixedStep(fixedStep);
				s_FixedSteps++;
				TickCoroutines(Phase.Fixed);
				Time.s_InFixedStep = false;
			}

			foreach (Component component in behaviours)
			{
				MethodInfo update = MessagesOf(component.GetType()).Update;
				if (update != null && component.m_Started && component.m_EnableState && !component.m_Destroyed)
				{
					Call(component, update, null);
				}
			}
			TickInvokes();
			TickCoroutines(Phase.Update);

			foreach (Component component in behaviours)
			{
				MethodInfo lateUpdate = MessagesOf(component.GetType()).LateUpdate;
				if (lateUpdate != null && component.m_Started && component.m_EnableState && !component.m_Destroyed)
				{
					Call(component, lateUpdate, null);
				}
			}

			Renderer.HostUpdateVisibility();
			TickCoroutines(Phase.EndOfFrame);
			ProcessDestroys();
			SceneManager.ProcessPendingLoads();
		}

		/// <summary>The game window gains or loses focus: Application.isFocused follows and focusChanged is raised.</summary>
		public static void SetFocus(bool focused)
		{
			Guard(() => Application.SetFocus(focused));
		}

		/// <summary>Runs engine-raised callbacks (scene events...) as Unity does: an exception is logged, not thrown.</summary>
		internal static void Guard(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Report(e);
			}
		}

		// ---------------------------------------------------------------- messages

		private static Messages MessagesOf(Type type)
		{
			if (s_Messages.TryGetValue(type, out Messages messages))
			{
				return messages;
			}
			messages = new Messages
			{
				Awake = FindMessage(type, "Awake"),
				OnEnable = FindMessage(type, "OnEnable"),
				Start = FindMessage(type, "Start"),
				FixedUpdate = FindMessage(type, "FixedUpdate"),
				Update = FindMessage(type, "Update"),
				LateUpdate = FindMessage(type, "LateUpdate"),
				OnDisable = FindMessage(type, "OnDisable"),
				OnDestroy = FindMessage(type, "OnDestroy"),
				OnApplicationQuit = FindMessage(type, "OnApplicationQuit"),
				Order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0
			};
			s_Messages[type] = messages;
			return messages;
		}

		private static bool IsBaseType(Type type)
		{
			return type == null || type == typeof(MonoBehaviour) || type == typeof(Behaviour) || type == typeof(Component) ||
				type == typeof(ScriptableObject) || type == typeof(Object) || type == typeof(object);
		}

		private static MethodInfo FindMessage(Type type, string name)
		{
			for (Type t = type; !IsBaseType(t); t = t.BaseType)
			{
				MethodInfo method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (method != null && !method.ContainsGenericParameters)
				{
					return method;
				}
			}
			return null;
		}

		private static MethodInfo FindByName(Type type, string name, object value)
		{
			MethodInfo noArgs = null;
			for (Type t = type; !IsBaseType(t); t = t.BaseType)
			{
				foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (method.Name != name || method.ContainsGenericParameters)
					{
						continue;
					}
					ParameterInfo[] parameters = method.GetParameters();
					if (parameters.Length == 1 && (value == null ? !parameters[0].ParameterType.IsValueType : parameters[0].ParameterType.IsInstanceOfType(value)))
					{
						return method;
					}
					if (parameters.Length == 0 && noArgs == null)
					{
						noArgs = method;
					}
				}
			}
			return noArgs;
		}

		private static void Report(Exception e)
		{
			Exceptions.Add(e);
			Debug.LogException(e);
		}

		private static object Call(object target, MethodInfo method, object[] args)
		{
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException ?? e);
				return null;
			}
		}

		internal static object CallByName(Component target, string name, object value)
		{
			MethodInfo method = FindByName(target.GetType(), name, value);
			if (method == null)
			{
				return null;
			}
			return Call(target, method, method.GetParameters().Length == 1 ? new[] { value } : null);
		}

		internal static bool SendMessageTo(GameObject go, string name, object value)
		{
			if (go == null || !go.activeInHierarchy)
			{
				return false;
			}
			bool received = false;
			foreach (Component component in go.m_Components.ToArray())
			{
				if (!(component is MonoBehaviour) || component.m_Destroyed)
				{
					continue;
				}
				MethodInfo method = FindByName(component.GetType(), name, value);
				if (method != null)
				{
					received = true;
					Call(component, method, method.GetParameters().Length == 1 ? new[] { value } : null);
				}
			}
			return received;
		}

		internal static void SendApplicationQuit()
		{
			foreach (GameObject go in s_GameObjects.ToArray())
			{
				foreach (Component component in go.m_Components.ToArray())
				{
					MethodInfo quit = MessagesOf(component.GetType()).OnApplicationQuit;
					if (quit != null && !component.m_Destroyed)
					{
						Call(component, quit, null);
					}
				}
			}
		}

		// ---------------------------------------------------------------- lifecycle

		internal static void RegisterGameObject(GameObject go)
		{
			go.m_Scene = SceneManager.ActiveData;
			s_GameObjects.Add(go);
			go.m_Scene.roots.Add(go);
		}

		internal static IEnumerable<GameObject> LiveGameObjects()
		{
			return s_GameObjects.ToArray();
		}

		internal static void AddRoot(GameObject go)
		{
			if (!go.m_IsTemplate && go.m_Scene != null && !go.m_Scene.roots.Contains(go))
			{
				go.m_Scene.roots.Add(go);
			}
		}

		internal static void RemoveRoot(GameObject go)
		{
			go.m_Scene?.roots.Remove(go);
		}

		internal static void SetRootIndex(GameObject go, int index)
		{
			if (go.m_Scene == null)
			{
				return;
			}
			List<GameObject> roots = go.m_Scene.roots;
			roots.Remove(go);
			roots.Insert(Math.Max(0, Math.Min(index, roots.Count)), go);
		}

		/// <summary>Moves a tree to a scene; a template tree (not in a scene) becomes live and vice versa.</summary>
		internal static void SetSceneOfTree(GameObject go, SceneData scene, bool template)
		{
			if (go.m_IsTemplate && !template)
			{
				s_GameObjects.Add(go);
			}
			else if (!go.m_IsTemplate && template)
			{
				s_GameObjects.Remove(go);
			}
			go.m_Scene = template ? null : scene;
			go.m_IsTemplate = template;
			foreach (Transform child in go.m_Transform.m_Children)
			{
				SetSceneOfTree(child.m_GameObject, scene, template);
			}
		}

		internal static void RefreshTree(GameObject go)
		{
			if (go.m_Destroyed)
			{
				return;
			}
			foreach (Component component in go.m_Components.ToArray())
			{
				RefreshComponent(component);
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				RefreshTree(child.m_GameObject);
			}
		}

		internal static void RefreshComponent(Component component)
		{
			if (component.m_Destroyed || component.m_Destroying)
			{
				return;
			}
			GameObject go = component.m_GameObject;
			bool live = go.activeInHierarchy;
			Messages messages = MessagesOf(component.GetType());
			if (live && !component.m_Awoken)
			{
				component.m_Awoken = true;
				if (messages.HasFrame)
				{
					// Only the frame lists follow DefaultExecutionOrder here; Awake and OnEnable
					// run in the order the tree is refreshed. Unity also orders Awake and OnEnable
					// by execution order.
					InsertBehaviour(component, messages.Order);
				}
				if (messages.Awake != null)
				{
					Call(component, messages.Awake, null);
				}
				if (component.m_Destroyed || component.m_Destroying)
				{
					return;
				}
				live = go.activeInHierarchy;
			}
			bool enable = live && component.HostEnabled;
			if (enable && !component.m_EnableState)
			{
				component.m_EnableState = true;
				if (messages.OnEnable != null)
				{
					Call(component, messages.OnEnable, null);
				}
			}
			else if (!enable && component.m_EnableState)
			{
				component.m_EnableState = false;
				if (messages.OnDisable != null)
				{
					Call(component, messages.OnDisable, null);
				}
			}
			if (!go.activeInHierarchy && component is MonoBehaviour behaviour)
			{
				StopCoroutines(behaviour, null, null);
			}
		}

		private static void InsertBehaviour(Component component, int order)
		{
			int index = s_Behaviours.Count;
			while (index > 0 && MessagesOf(s_Behaviours[index - 1].GetType()).Order > order)
			{
				index--;
			}
			s_Behaviours.Insert(index, component);
		}

		internal static void AwakeScriptable(ScriptableObject scriptable)
		{
			s_Scriptables.Add(scriptable);
			Messages messages = MessagesOf(scriptable.GetType());
			if (messages.Awake != null)
			{
				Call(scriptable, messages.Awake, null);
			}
			if (messages.OnEnable != null && !scriptable.m_Destroyed)
			{
				Call(scriptable, messages.OnEnable, null);
			}
		}

		internal static List<Object> FindObjects(Type type, bool includeInactive)
		{
			List<Object> result = new List<Object>();
			foreach (GameObject go in s_GameObjects.ToArray())
			{
				if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy))
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					result.Add(go);
				}
				foreach (Component component in go.m_Components)
				{
					if (type.IsInstanceOfType(component))
					{
						result.Add(component);
					}
				}
			}
			foreach (ScriptableObject scriptable in s_Scriptables)
			{
				if (!scriptable.m_Destroyed && type.IsInstanceOfType(scriptable))
				{
					result.Add(scriptable);
				}
			}
			return result;
		}

		// ---------------------------------------------------------------- destroy

		internal static void ScheduleDestroy(Object target, float delay)
		{
			s_Destroys.Add(new PendingDestroy { target = target, due = delay > 0f ? Time.s_Time + delay : double.NegativeInfinity });
		}

		private static void ProcessDestroys()
		{
			if (s_Destroys.Count == 0)
			{
				return;
			}
			foreach (PendingDestroy pending in s_Destroys.ToArray())
			{
				if (pending.due <= Time.s_Time)
				{
					s_Destroys.Remove(pending);
					DestroyNow(pending.target);
				}
			}
		}

		internal static void DestroyNow(Object target)
		{
			if ((object)target == null || target.m_Destroyed || target.m_Destroying)
			{
				return;
			}
			switch (target)
			{
				case GameObject go:
					DestroyGameObject(go);
					break;
				case Transform transform:
					if ((object)transform.m_GameObject != null && (object)transform.m_GameObject.m_Transform == transform)
					{
						Debug.LogError("Destroying the transform component is not allowed.");
					}
					break;
				case Component component:
					DestroyComponent(component);
					break;
				case ScriptableObject scriptable:
					scriptable.m_Destroying = true;
					Messages messages = MessagesOf(scriptable.GetType());
					if (messages.OnDisable != null)
					{
						Call(scriptable, messages.OnDisable, null);
					}
					if (messages.OnDestroy != null)
					{
						Call(scriptable, messages.OnDestroy, null);
					}
					scriptable.m_Destroyed = true;
					s_Scriptables.Remove(scriptable);
					break;
				default:
					target.m_Destroyed = true;
					break;
			}
		}

		private static void DestroyComponent(Component component)
		{
			component.m_Destroying = true;
			Messages messages = MessagesOf(component.GetType());
			if (component.m_EnableState)
			{
				component.m_EnableState = false;
				if (messages.OnDisable != null)
				{
					Call(component, messages.OnDisable, null);
				}
			}
			if (component is MonoBehaviour behaviour)
			{
				StopCoroutines(behaviour, null, null);
				CancelInvoke(behaviour, null);
			}
			if (component.m_Awoken && messages.OnDestroy != null)
			{
				Call(component, messages.OnDestroy, null);
			}
			component.m_GameObject?.m_Components.Remove(component);
			component.m_Destroyed = true;
		}

		private static void CollectTree(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.m_Transform.m_Children)
			{
				CollectTree(child.m_GameObject, tree);
			}
		}

		private static void DestroyGameObject(GameObject root)
		{
			List<GameObject> tree = new List<GameObject>();
			CollectTree(root, tree);
			foreach (GameObject go in tree)
			{
				go.m_Destroying = true;
				foreach (Component component in go.m_Components)
				{
					component.m_Destroying = true;
				}
			}
			foreach (GameObject go in tree)
			{
				foreach (Component component in go.m_Components.ToArray())
				{
					if (component.m_EnableState)
					{
						component.m_EnableState = false;
						MethodInfo onDisable = MessagesOf(component.GetType()).OnDisable;
						if (onDisable != null)
						{
							Call(component, onDisable, null);
						}
					}
				}
			}
			foreach (GameObject go in tree)
			{
				foreach (Component component in go.m_Components.ToArray())
				{
					if (component is MonoBehaviour behaviour)
					{
						StopCoroutines(behaviour, null, null);
						CancelInvoke(behaviour, null);
					}
					MethodInfo onDestroy = MessagesOf(component.GetType()).OnDestroy;
					if (component.m_Awoken && onDestroy != null)
					{
						Call(component, onDestroy, null);
					}
				}
			}
			Transform parent = root.m_Transform.m_Parent;
			if ((object)parent != null)
			{
				parent.m_Children.Remove(root.m_Transform);
				root.m_Transform.m_Parent = null;
			}
			else
			{
				RemoveRoot(root);
			}
			foreach (GameObject go in tree)
			{
				foreach (Component component in go.m_Components)
				{
					component.m_Destroyed = true;
				}
				go.m_Destroyed = true;
				if (!go.m_IsTemplate)
				{
					s_GameObjects.Remove(go);
				}
			}
		}

		// ---------------------------------------------------------------- coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine coroutine = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
			coroutine.m_Stack.Add(routine);
			s_Coroutines.Add(coroutine);
			Advance(coroutine);
			return coroutine;
		}

		internal static void StopCoroutine(Coroutine coroutine)
		{
			coroutine.m_Done = true;
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			foreach (Coroutine coroutine in s_Coroutines)
			{
				if ((object)coroutine.m_Owner != owner || coroutine.m_Done)
				{
					continue;
				}
				if (routine != null && coroutine.m_Routine != routine)
				{
					continue;
				}
				if (methodName != null && coroutine.m_MethodName != methodName)
				{
					continue;
				}
				coroutine.m_Done = true;
			}
		}

		private static void Advance(Coroutine coroutine)
		{
			while (!coroutine.m_Done)
			{
				IEnumerator top = coroutine.m_Stack[coroutine.m_Stack.Count - 1];
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Report(e);
					coroutine.m_Done = true;
					return;
				}
				if (coroutine.m_Done)
				{
					return;
				}
				if (!more)
				{
					coroutine.m_Stack.RemoveAt(coroutine.m_Stack.Count - 1);
					if (coroutine.m_Stack.Count == 0)
					{
						coroutine.m_Done = true;
						ResumeWaitingOn(coroutine);
						return;
					}
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					coroutine.m_Stack.Add(nested);
					continue;
				}
				coroutine.m_Wait = current;
				coroutine.m_WaitFrame = Time.s_FrameCount;
				coroutine.m_WaitFixedStep = s_FixedSteps;
				if (current is WaitForSeconds wait)
				{
					coroutine.m_WaitUntil = Time.s_Time + wait.m_Seconds;
				}
				return;
			}
		}

		private static void ResumeWaitingOn(Coroutine finished)
		{
			foreach (Coroutine waiting in s_Coroutines.ToArray())
			{
				if (!waiting.m_Done && waiting.m_Wait == finished)
				{
					waiting.m_Wait = null;
					Advance(waiting);
				}
			}
		}

		private static bool Ready(Coroutine coroutine, Phase phase)
		{
			object wait = coroutine.m_Wait;
			switch (phase)
			{
				case Phase.Fixed:
					return wait is WaitForFixedUpdate && s_FixedSteps > coroutine.m_WaitFixedStep;
				case Phase.EndOfFrame:
					return wait is WaitForEndOfFrame;
			}
			if (wait is WaitForEndOfFrame || wait is WaitForFixedUpdate || Time.s_FrameCount <= coroutine.m_WaitFrame)
			{
				return false;
			}
			switch (wait)
			{
				case WaitForSeconds _:
					return Time.s_Time >= coroutine.m_WaitUntil;
				case Coroutine other:
					return other.m_Done;
				case AsyncOperation operation:
					return operation.isDone;
				default:
					return true;
			}
		}

		private static void TickCoroutines(Phase phase)
		{
			if (s_Coroutines.Count == 0)
			{
				return;
			}
			foreach (Coroutine coroutine in s_Coroutines.ToArray())
			{
				if (coroutine.m_Done)
				{
					continue;
				}
				MonoBehaviour owner = coroutine.m_Owner;
				if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy)
				{
					coroutine.m_Done = true;
					continue;
				}
				if (Ready(coroutine, phase))
				{
					Advance(coroutine);
				}
			}
			s_Coroutines.RemoveAll(c => c.m_Done);
		}

		// ---------------------------------------------------------------- invoke

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			s_Invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.s_Time + time, repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			foreach (InvokeEntry entry in s_Invokes)
			{
				if ((object)entry.owner == owner && (method == null || entry.method == method))
				{
					entry.done = true;
				}
			}
		}

		private static void TickInvokes()
		{
			if (s_Invokes.Count == 0)
			{
				return;
			}
			foreach (InvokeEntry entry in s_Invokes.ToArray())
			{
				if (entry.done || entry.owner.m_Destroyed)
				{
					entry.done = true;
					continue;
				}
				if (entry.due > Time.s_Time || !entry.owner.m_GameObject.activeInHierarchy)
				{
					continue;
				}
				if (entry.repeat > 0f)
				{
					entry.due += entry.repeat;
				}
				else
				{
					entry.done = true;
				}
				CallByName(entry.owner, entry.method, null);
			}
			s_Invokes.RemoveAll(e => e.done);
		}

		// ---------------------------------------------------------------- scenes

		internal static void BuildScene(SceneData scene)
		{
			if (SceneBuilders.TryGetValue(scene.name, out Action<Scene> builder) && builder != null)
			{
				try
				{
					builder(new Scene(scene));
				}
				catch (Exception e)
				{
					Report(e);
				}
			}
		}
	}
}
