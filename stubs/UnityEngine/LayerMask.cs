// Stand-in for UnityEngine.LayerMask and Space (UnityEngine): layer bits with the project's layer names.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1
	}

	[Serializable]
	[JsonConverter(typeof(LayerMaskJsonConverter))]
	public struct LayerMask
	{
		/// <summary>
		/// Layer names come only from this fixed table, while Unity reads them from the project's
		/// settings; Unity's LayerToName has no counterpart here.
		/// </summary>
		private static readonly Dictionary<int, string> Names = new Dictionary<int, string>
		{
			{ 0, "Default" },
			{ 1, "TransparentFX" },
			{ 2, "Ignore Raycast" },
			{ 4, "Water" },
			{ 5, "UI" },
			{ 8, "Player" },
			{ 9, "Interactable Buffer" },
			{ 10, "LanternHide" }
		};

		[SerializeField]
		private int m_Mask;

		public int value
		{
			get => m_Mask;
			set => m_Mask = value;
		}

		public static implicit operator int(LayerMask mask) => mask.m_Mask;

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask = new LayerMask();
			mask.m_Mask = intVal;
			return mask;
		}

		public static int NameToLayer(string layerName)
		{
			foreach (KeyValuePair<int, string> pair in Names)
			{
				if (pair.Value == layerName)
				{
					return pair.Key;
				}
			}
			return -1;
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string layerName in layerNames)
			{
				int layer = NameToLayer(layerName);
				if (layer != -1)
				{
					mask |= 1 << layer;
				}
			}
			return mask;
		}

		public override string ToString() => m_Mask.ToString();
	}

	internal class LayerMaskJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType) => objectType == typeof(LayerMask);

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue(((LayerMask)value).value);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			JToken token = JToken.Load(reader);
			if (token.Type == JTokenType.Object)
			{
				token = token["value"] ?? token["m_Bits"] ?? token["m_Mask"] ?? new JValue(0);
			}
			if (token.Type == JTokenType.Array)
			{
				return (LayerMask)LayerMask.GetMask(token.ToObject<string[]>());
			}
			return (LayerMask)token.Value<int>();
		}
	}
}
