// Stand-in for Resources and TextAsset (UnityEngine): assets read from the program folder's Resources/ files.
//
// Files live in <AppContext.BaseDirectory>/Resources/<path>.<ext>; Load returns null when there is none.
// - TextAsset: <path>.txt, else .bytes, else .json (text = the file's text, bytes = its bytes).
// - Any other asset (ScriptableObject, Sprite, Material...): <path>.json = an object of its serialized fields
//   (public and [SerializeField] fields of game types; fields or public settable properties of stand-in types).
//   An optional "$type": "Full.Type.Name" picks a subclass of the requested type. The asset is named after the file.
//   ScriptableObjects get Awake/OnEnable when loaded.
// - Prefab (requested as GameObject or a Component type, or as Object when the file has "components"/"children"):
//   { "name": "Root", "active": true, "tag": "Untagged", "layer": 0,
//     "components": [ { "type": "Full.Type.Name", "enabled": true, "fields": { "field": value, ... } } ],
//     "children": [ { same shape } ] }
//   Every GameObject has its Transform already; list "UnityEngine.Transform" (or RectTransform) with fields such as
//   "localPosition": {"x":0,"y":1,"z":0}, "localEulerAngles", "localScale" to set it. [RequireComponent] types missing
//   from the list are added. Types are searched in all loaded assemblies (full name, else short name).
//   Load returns an inactive template (in no scene, never Awaked); Instantiate copies it into the active scene.
// Object references in a field (UnityEngine.Object types), as JSON strings:
//   "Canvas/Title"               the GameObject at that path below the prefab root ("" or "." = the root), or, when
//                                the field's type is a Component, the first component of that type on it;
//   "Canvas/Title#Full.Type"     the component of that type (full or short name) on that object;
//   "res:Some/Asset"             Resources.Load("Some/Asset", fieldType) (in a non-prefab asset the "res:" is optional);
//   { ...fields... }             an inline asset (not GameObject/Component) of the field's type, "$type" allowed;
//   null                         null.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private byte[] m_Bytes;
		private string m_Text;

		public TextAsset() : this(string.Empty)
		{
		}

		public TextAsset(string text)
		{
			m_Text = text ?? string.Empty;
		}

		internal TextAsset(byte[] bytes)
		{
			m_Bytes = bytes;
		}

		public string text => m_Text ??= System.Text.Encoding.UTF8.GetString(m_Bytes);

		public override string ToString()
		{
			return text;
		}
	}

	public static class Resources
	{
		private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

		private static string FileOf(string path, string extension)
		{
			return Path.Combine(AppContext.BaseDirectory, "Resources", path.Replace('\\', '/').TrimStart('/') + extension);
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}
			Type type = systemTypeInstance ?? typeof(Object);
			string jsonFile = FileOf(path, ".json");
			if (type == typeof(TextAsset) || (type == typeof(Object) && !File.Exists(jsonFile)))
			{
				return LoadText(path);
			}
			if (!File.Exists(jsonFile))
			{
				return null;
			}
			if (s_Cache.TryGetValue(path, out Object cached) && cached != null)
			{
				return Match(cached, type);
			}
			try
			{
				JObject json = JObject.Parse(File.ReadAllText(jsonFile));
				bool prefab = typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) ||
					(type == typeof(Object) && (json["components"] != null || json["children"] != null));
				Object asset = prefab ? LoadPrefab(json, Path.GetFileName(path)) : CreateAsset(json, type, Path.GetFileName(path), null);
				if (asset == null)
				{
					return null;
				}
				s_Cache[path] = asset;
				return Match(asset, type);
			}
			catch (Exception e)
			{
				Debug.LogError($"Resources.Load(\"{path}\"): {e.Message}");
				return null;
			}
		}

		private static Object Match(Object asset, Type type)
		{
			if (type.IsInstanceOfType(asset))
			{
				return asset;
			}
			if (asset is GameObject go && typeof(Component).IsAssignableFrom(type))
			{
				return go.GetComponent(type);
			}
			return null;
		}

		private static TextAsset LoadText(string path)
		{
			string key = "text:" + path;
			if (s_Cache.TryGetValue(key, out Object cached) && cached != null)
			{
				return (TextAsset)cached;
			}
			foreach (string extension in new[] { ".txt", ".bytes", ".json" })
			{
				string file = FileOf(path, extension);
				if (File.Exists(file))
				{
					TextAsset asset = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
					s_Cache[key] = asset;
					return asset;
				}
			}
			return null;
		}

		private static JsonSerializer Serializer(GameObject prefabRoot)
		{
			JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
			{
				ContractResolver = AssetContractResolver.Instance,
				ObjectCreationHandling = ObjectCreationHandling.Replace,
				MissingMemberHandling = MissingMemberHandling.Ignore
			});
			serializer.Converters.Add(new AssetReferenceConverter(prefabRoot));
			return serializer;
		}

		internal static Object CreateAsset(JObject json, Type type, string name, JsonSerializer serializer)
		{
			string typeName = (string)json["$type"];
			if (typeName != null)
			{
				Type named = EngineHost.FindType(typeName);
				if (named == null || !type.IsAssignableFrom(named))
				{
					Debug.LogError($"Asset '{name}': type '{typeName}' not found or not a {type.Name}.");
					return null;
				}
				type = named;
			}
			if (type.IsAbstract || type == typeof(Object))
			{
				Debug.LogError($"Asset '{name}': cannot create an abstract {type.Name}; give \"$type\".");
				return null;
			}
			JObject fields = (JObject)json.DeepClone();
			fields.Remove("$type");
			Object asset = typeof(ScriptableObject).IsAssignableFrom(type)
				? ScriptableObject.CreateUninitialized(type)
				: (Object)SerializedFields.CreateObject(type);
			asset.name = name;
			asset.m_IsAsset = true;
			(serializer ?? Serializer(null)).Populate(fields.CreateReader(), asset);
			if (asset is ScriptableObject scriptable)
			{
				EngineHost.AwakeScriptable(scriptable);
			}
			return asset;
		}

		private static GameObject LoadPrefab(JObject json, string fileName)
		{
			List<(Component component, JObject fields)> pending = new List<(Component, JObject)>();
			GameObject root = BuildNode(json, null, pending, fileName);
			JsonSerializer serializer = Serializer(root);
			foreach ((Component component, JObject fields) in pending)
			{
				serializer.Populate(fields.CreateReader(), component);
			}
			return root;
		}

		private static GameObject BuildNode(JObject node, Transform parent, List<(Component, JObject)> pending, string defaultName)
		{
			GameObject go = new GameObject((string)node["name"] ?? defaultName, true);
			go.m_ActiveSelf = (bool?)node["active"] ?? true;
			go.tag = (string)node["tag"];
			go.layer = (int?)node["layer"] ?? 0;
			if (parent != null)
			{
				go.m_Transform.m_Parent = parent;
				parent.m_Children.Add(go.m_Transform);
			}
			List<Component> added = new List<Component>();
			if (node["components"] is JArray components)
			{
				foreach (JToken entry in components)
				{
					string typeName = (string)entry["type"];
					Type type = EngineHost.FindType(typeName);
					if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
					{
						Debug.LogError($"Prefab '{defaultName}': component type '{typeName}' not found.");
						continue;
					}
					Component component = typeof(Transform).IsAssignableFrom(type) ? go.AddComponent(type) : go.AddComponentInternal(type);
					added.Add(component);
					if (component is Behaviour behaviour && entry["enabled"] != null)
					{
						behaviour.m_Enabled = (bool)entry["enabled"];
					}
					if (entry["fields"] is JObject fields)
					{
						pending.Add((component, fields));
					}
				}
			}
			foreach (Component component in added)
			{
				foreach (RequireComponent require in component.GetType().GetCustomAttributes(typeof(RequireComponent), true))
				{
					foreach (Type required in require.Types)
					{
						if (!required.IsAbstract && go.GetComponent(required) == null)
						{
							go.AddComponent(required);
						}
					}
				}
			}
			if (node["children"] is JArray children)
			{
				foreach (JToken child in children)
				{
					BuildNode((JObject)child, go.m_Transform, pending, "GameObject");
				}
			}
			return go;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> result = new List<T>();
			foreach (Object asset in LoadAll(path, typeof(T)))
			{
				result.Add((T)asset);
			}
			return result.ToArray();
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> result = new List<Object>();
			string folder = Path.Combine(AppContext.BaseDirectory, "Resources", (path ?? string.Empty).Replace('\\', '/').TrimStart('/'));
			Object single = Load(path, systemTypeInstance);
			if (single != null)
			{
				result.Add(single);
			}
			if (!Directory.Exists(folder))
			{
				return result.ToArray();
			}
			string rootFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
			HashSet<string> seen = new HashSet<string>();
			List<string> files = new List<string>(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
			files.Sort(StringComparer.Ordinal);
			foreach (string file in files)
			{
				string relative = Path.GetRelativePath(rootFolder, file).Replace('\\', '/');
				string assetPath = relative.Substring(0, relative.Length - Path.GetExtension(relative).Length);
				if (!seen.Add(assetPath))
				{
					continue;
				}
				Object asset = Load(assetPath, systemTypeInstance);
				if (asset != null)
				{
					result.Add(asset);
				}
			}
			return result.ToArray();
		}
	}
}
