// Stand-in for the engine's serializer rules (UnityEngine): which fields Instantiate copies and assets fill.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	/// <summary>
	/// Unity's rule for game types: public or [SerializeField] instance fields, not [NonSerialized], not readonly, of a
	/// serializable type (primitive, enum, string, UnityEngine.Object, [Serializable] class/struct, array or List of those).
	/// Stand-in data types (engine namespaces, or any non-Object type of this assembly) keep all their instance fields,
	/// since they hold their state in private fields. Delegates (and lists of them) are never copied.
	/// </summary>
	internal static class SerializedFields
	{
		private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
		private static readonly Assembly s_StubAssembly = typeof(Object).Assembly;

		private static bool IsStopType(Type type)
		{
			return type == null || type == typeof(object) || type == typeof(ValueType) || type == typeof(Object) || type == typeof(Component) ||
				type == typeof(Behaviour) || type == typeof(MonoBehaviour) || type == typeof(ScriptableObject) || type == typeof(Transform) ||
				type == typeof(GameObject);
		}

		internal static bool IsStubType(Type type)
		{
			return type.Assembly == s_StubAssembly;
		}

		internal static bool KeepsAllFields(Type type)
		{
			if (!IsStubType(type))
			{
				return false;
			}
			string ns = type.Namespace ?? string.Empty;
			return !typeof(Object).IsAssignableFrom(type) || ns.StartsWith("UnityEngine") || ns.StartsWith("TMPro") || ns.StartsWith("Cinemachine") ||
				ns.StartsWith("Unity.");
		}

		internal static bool IsDelegateLike(Type type)
		{
			if (typeof(Delegate).IsAssignableFrom(type))
			{
				return true;
			}
			if (type.IsArray)
			{
				return IsDelegateLike(type.GetElementType());
			}
			if (type.IsGenericType)
			{
				foreach (Type argument in type.GetGenericArguments())
				{
					if (typeof(Delegate).IsAssignableFrom(argument))
					{
						return true;
					}
				}
			}
			return false;
		}

		internal static bool IsSerializable(Type type)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || typeof(Object).IsAssignableFrom(type))
			{
				return true;
			}
			if (type.IsArray)
			{
				// Fields such as int[][] or List<int[]> count as serializable here, because each
				// level checks only its own element type; Unity's serializer does not serialize
				// nested arrays or lists, so it skips those fields.
				return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return IsSerializable(type.GetGenericArguments()[0]);
			}
			if (IsDelegateLike(type) || type.IsAbstract || type.IsInterface)
			{
				return false;
			}
			if (IsStubType(type))
			{
				return true;
			}
			if ((type.Namespace ?? string.Empty).StartsWith("System"))
			{
				return false;
			}
			return type.IsDefined(typeof(SerializableAttribute), false);
		}

		internal static FieldInfo[] Of(Type type)
		{
			lock (s_Fields)
			{
				if (s_Fields.TryGetValue(type, out FieldInfo[] cached))
				{
					return cached;
				}
			}
			List<FieldInfo> fields = new List<FieldInfo>();
			for (Type t = type; !IsStopType(t); t = t.BaseType)
			{
				bool all = KeepsAllFields(t);
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsDefined(typeof(NonSerializedAttribute), false) || IsDelegateLike(field.FieldType))
					{
						continue;
					}
					if (!all)
					{
						bool marked = field.IsPublic || field.IsDefined(typeof(SerializeField), true);
						if (!marked || field.IsInitOnly || !IsSerializable(field.FieldType))
						{
							continue;
						}
					}
					fields.Add(field);
				}
			}
			FieldInfo[] result = fields.ToArray();
			lock (s_Fields)
			{
				s_Fields[type] = result;
			}
			return result;
		}

		/// <summary>
		/// As Unity's serializer does, a new component or asset of a game type has no null serialized
		/// field: strings are empty, arrays and lists empty, serializable classes (UnityEvent too) new.
		/// </summary>
		internal static void FillDefaults(object target, int depth = 0)
		{
			if (target == null || depth > 7)
			{
				return;
			}
			foreach (FieldInfo field in Of(target.GetType()))
			{
				Type type = field.FieldType;
				if (IsStubType(field.DeclaringType) || field.GetValue(target) != null || type.IsValueType || typeof(Object).IsAssignableFrom(type))
				{
					continue;
				}
				object value;
				if (type == typeof(string))
				{
					value = string.Empty;
				}
				else if (type.IsArray)
				{
					value = Array.CreateInstance(type.GetElementType(), 0);
				}
				else
				{
					value = CreateObject(type);
					FillDefaults(value, depth + 1);
				}
				field.SetValue(target, value);
			}
		}

		internal static object CreateObject(Type type)
		{
			if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				return Activator.CreateInstance(type, true);
			}
			return RuntimeHelpers.GetUninitializedObject(type);
		}

		internal static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo field in Of(source.GetType()))
			{
				field.SetValue(target, CopyValue(field.GetValue(source), map, depth));
			}
		}

		internal static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null)
			{
				return null;
			}
			if (value is Object obj)
			{
				return map != null && map.TryGetValue(obj, out Object mapped) ? mapped : obj;
			}
			Type type = value.GetType();
			// Past depth ten the value comes back as it is, so the clone shares that nested object
			// with the source. Unity's Instantiate goes through serialization and never gives a
			// clone the source's plain class instances.
			if (type.IsPrimitive || type.IsEnum || value is string || value is decimal || depth > 10)
			{
				return value;
			}
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				}
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
				{
					copy.Add(CopyValue(item, map, depth + 1));
				}
				return copy;
			}
			if (value is IDictionary dictionary && type.GetConstructor(Type.EmptyTypes) != null)
			{
				IDictionary copy = (IDictionary)Activator.CreateInstance(type);
				foreach (DictionaryEntry entry in dictionary)
				{
					copy[CopyValue(entry.Key, map, depth + 1)] = CopyValue(entry.Value, map, depth + 1);
				}
				return copy;
			}
			if ((type.Namespace ?? string.Empty).StartsWith("System") || IsDelegateLike(type))
			{
				return value;
			}
			if (type.IsValueType)
			{
				object boxed = RuntimeHelpers.GetObjectValue(value);
				CopyFields(value, boxed, map, depth + 1);
				return boxed;
			}
			object clone = CreateObject(type);
			CopyFields(value, clone, map, depth + 1);
			return clone;
		}
	}

	/// <summary>Newtonsoft contract for asset files: the serialized fields above, plus public settable properties of stand-in types.</summary>
	internal sealed class AssetContractResolver : DefaultContractResolver
	{
		internal static readonly AssetContractResolver Instance = new AssetContractResolver();

		protected override JsonContract CreateContract(Type objectType)
		{
			if (typeof(Object).IsAssignableFrom(objectType))
			{
				return CreateObjectContract(objectType);
			}
			return base.CreateContract(objectType);
		}

		protected override List<MemberInfo> GetSerializableMembers(Type objectType)
		{
			if (objectType.IsPrimitive || objectType == typeof(string) || (objectType.Namespace ?? string.Empty).StartsWith("System"))
			{
				return base.GetSerializableMembers(objectType);
			}
			List<MemberInfo> members = new List<MemberInfo>();
			HashSet<string> names = new HashSet<string>();
			foreach (FieldInfo field in SerializedFields.Of(objectType))
			{
				if (!field.Name.Contains("<") && names.Add(field.Name))
				{
					members.Add(field);
				}
			}
			if (SerializedFields.IsStubType(objectType))
			{
				foreach (PropertyInfo property in objectType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
				{
					if (property.CanWrite && property.CanRead && property.GetIndexParameters().Length == 0 && property.SetMethod.IsPublic && names.Add(property.Name))
					{
						members.Add(property);
					}
				}
			}
			return members;
		}

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty property = base.CreateProperty(member, memberSerialization);
			property.PropertyName = member.Name;
			property.Ignored = false;
			property.Readable = true;
			property.Writable = true;
			return property;
		}
	}

	/// <summary>Reads a UnityEngine.Object reference in an asset file (see Resources for the conventions).</summary>
	internal sealed class AssetReferenceConverter : JsonConverter
	{
		private readonly GameObject m_PrefabRoot;

		public AssetReferenceConverter(GameObject prefabRoot)
		{
			m_PrefabRoot = prefabRoot;
		}

		public override bool CanWrite => false;

		public override bool CanConvert(Type objectType)
		{
			return typeof(Object).IsAssignableFrom(objectType);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			JToken token = JToken.Load(reader);
			if (token.Type == JTokenType.Null)
			{
				return null;
			}
			if (token.Type == JTokenType.String)
			{
				return Resolve((string)token, objectType);
			}
			if (token is JObject inline && !typeof(GameObject).IsAssignableFrom(objectType) && !typeof(Component).IsAssignableFrom(objectType))
			{
				return Resources.CreateAsset(inline, objectType, objectType.Name, serializer);
			}
			return null;
		}

		private Object Resolve(string reference, Type objectType)
		{
			if (reference.StartsWith("res:"))
			{
				return Resources.Load(reference.Substring(4), objectType);
			}
			if (m_PrefabRoot == null)
			{
				return Resources.Load(reference, objectType);
			}
			string path = reference;
			string typeName = null;
			int hash = reference.IndexOf('#');
			if (hash >= 0)
			{
				path = reference.Substring(0, hash);
				typeName = reference.Substring(hash + 1);
			}
			Transform node = path.Length == 0 || path == "." ? m_PrefabRoot.transform : m_PrefabRoot.transform.Find(path);
			if ((object)node == null)
			{
				Debug.LogError($"Prefab '{m_PrefabRoot.name}': no object at path '{path}'.");
				return null;
			}
			if (typeof(GameObject).IsAssignableFrom(objectType) && typeName == null)
			{
				return node.gameObject;
			}
			foreach (Component component in node.gameObject.m_Components)
			{
				Type type = component.GetType();
				bool named = typeName == null || type.FullName == typeName || type.Name == typeName;
				if (named && objectType.IsInstanceOfType(component))
				{
					return component;
				}
			}
			Debug.LogError($"Prefab '{m_PrefabRoot.name}': no {typeName ?? objectType.Name} at path '{path}'.");
			return null;
		}
	}
}
