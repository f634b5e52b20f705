using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObraNex.ENA4
{
	/// <summary>
	/// A bank of save values by key, stored as JSON tokens. Keys match case-insensitively:
	/// "Flag_A" and "flag_a" are the same entry.
	/// </summary>
	[Serializable]
	[PublicAPI]
	public class CaseInsensitiveDataBank
	{
		[JsonProperty] private Dictionary<string, JToken> entries = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);

		public bool HasKey(string key) => key != null && entries.ContainsKey(key);

		public void SetStruct<T>(string key, T value) where T : struct => entries[key] = JToken.FromObject(value);

		public void SetClass<T>(string key, T value) where T : class => entries[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);

		public bool TryGetStruct<T>(string key, out T value) where T : struct => TryGetValue(key, out value);

		public T GetStruct<T>(string key, T defaultValue = default) where T : struct => GetValue(key, defaultValue);

		public bool TryGetClass<T>(string key, out T value) where T : class => TryGetValue(key, out value);

		public T GetClass<T>(string key, T defaultValue = null) where T : class => GetValue(key, defaultValue);

		/// <summary>
		/// False when the key is missing or its value cannot be read as <typeparamref name="T"/>.
		/// </summary>
		public bool TryGetValue<T>(string key, out T value)
		{
			value = default;
			if (key == null || !entries.TryGetValue(key, out JToken token) || token == null)
			{
				return false;
			}

			try
			{
				value = token.ToObject<T>();
				return true;
			}
			catch (Exception exception) when (exception is JsonException || exception is ArgumentException || exception is FormatException || exception is InvalidCastException)
			{
				return false;
			}
		}

		public T GetValue<T>(string key, T defaultValue) => TryGetValue(key, out T value) ? value : defaultValue;

		public bool RemoveEntry(string key) => key != null && entries.Remove(key);

		public void DeleteAllEntries() => entries.Clear();

		/// <summary>
		/// The JSON load can give the dictionary the default case-sensitive comparer; rebuild it.
		/// </summary>
		[System.Runtime.Serialization.OnDeserialized]
		private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
		{
			entries = new Dictionary<string, JToken>(entries ?? new Dictionary<string, JToken>(), StringComparer.OrdinalIgnoreCase);
		}
	}
}
