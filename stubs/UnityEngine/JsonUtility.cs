// Stand-in for UnityEngine.JsonUtility (UnityEngine): public and [SerializeField] fields to and from JSON by Newtonsoft.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static readonly JsonSerializerSettings Settings = CreateSettings(false);

		public static JsonSerializerSettings CreateSettings(bool prettyPrint)
		{
			return new JsonSerializerSettings
			{
				ContractResolver = UnityFieldContractResolver.Instance,
				ObjectCreationHandling = ObjectCreationHandling.Replace,
				ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
				Formatting = prettyPrint ? Formatting.Indented : Formatting.None
			};
		}

		public static T FromJson<T>(string json)
		{
			return (T)FromJson(json, typeof(T));
		}

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			if (type == null)
			{
				throw new ArgumentNullException(nameof(type));
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			}
			return JsonConvert.DeserializeObject(json, type, Settings);
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (objectToOverwrite == null)
			{
				throw new ArgumentNullException(nameof(objectToOverwrite));
			}
			if (string.IsNullOrEmpty(json))
			{
				return;
			}
			JsonConvert.PopulateObject(json, objectToOverwrite, Settings);
		}
	}

	// Unity's serialization rule: instance fields that are public or marked [SerializeField] (or
	// [JsonProperty]), inherited ones included, no properties; [NonSerialized], readonly and
	// delegate fields are skipped. A field that holds a UnityEngine.Object is written as
	// {"instanceID": n} and left as it is when read, as Unity does.
	public class UnityFieldContractResolver : DefaultContractResolver
	{
		public static readonly UnityFieldContractResolver Instance = new UnityFieldContractResolver();

		protected override List<MemberInfo> GetSerializableMembers(Type objectType)
		{
			List<MemberInfo> members = new List<MemberInfo>();
			Stack<Type> chain = new Stack<Type>();
			for (Type type = objectType; type != null && type != typeof(object) && type != typeof(ValueType); type = type.BaseType)
			{
				chain.Push(type);
			}
			while (chain.Count > 0)
			{
				Type type = chain.Pop();
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (IsSerializedField(field))
					{
						members.Add(field);
					}
				}
			}
			return members;
		}

		public static bool IsSerializedField(FieldInfo field)
		{
			if (field.IsStatic || field.IsInitOnly || field.IsNotSerialized || typeof(Delegate).IsAssignableFrom(field.FieldType))
			{
				return false;
			}
			return field.IsPublic || field.IsDefined(typeof(SerializeField), true) || field.IsDefined(typeof(JsonPropertyAttribute), true);
		}

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty property = base.CreateProperty(member, MemberSerialization.Fields);
			property.Readable = true;
			property.Writable = true;
			Type type = property.PropertyType;
			if (typeof(Object).IsAssignableFrom(type))
			{
				property.Converter = ObjectReferenceConverter.Instance;
			}
			else if (type != null && (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))))
			{
				Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				if (typeof(Object).IsAssignableFrom(element))
				{
					property.ItemConverter = ObjectReferenceConverter.Instance;
				}
			}
			return property;
		}
	}

	internal class ObjectReferenceConverter : JsonConverter
	{
		public static readonly ObjectReferenceConverter Instance = new ObjectReferenceConverter();

		public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			Object obj = value as Object;
			writer.WriteStartObject();
			writer.WritePropertyName("instanceID");
			writer.WriteValue(obj == null ? 0 : obj.GetInstanceID());
			writer.WriteEndObject();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			reader.Skip();
			return existingValue;
		}
	}
}
