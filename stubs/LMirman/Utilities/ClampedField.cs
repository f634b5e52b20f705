// Stand-in for ClampedValue/ClampedField (LMirman.Utilities): a value kept within [Min, Max], stored in JSON as the bare value.
using System;
using Newtonsoft.Json;

namespace LMirman.Utilities
{
	/// <summary>A value kept within [Min, Max]; converts to T.</summary>
	public class ClampedValue<T> where T : IComparable<T>
	{
		private T value;

		public ClampedValue(T value, T min, T max)
		{
			Min = min;
			Max = max;
			Value = value;
		}

		public T Min { get; }
		public T Max { get; }

		public T Value
		{
			get => value;
			set
			{
				if (value.CompareTo(Min) < 0)
				{
					value = Min;
				}
				else if (value.CompareTo(Max) > 0)
				{
					value = Max;
				}
				this.value = value;
			}
		}

		public static implicit operator T(ClampedValue<T> clamped) => clamped.Value;

		public override string ToString() => value.ToString();
	}

	/// <summary>A ClampedValue for serialized data: JSON holds the bare value.</summary>
	[Serializable]
	[JsonConverter(typeof(ClampedFieldConverter))]
	public class ClampedField<T> : ClampedValue<T> where T : IComparable<T>
	{
		public ClampedField(T value, T min, T max) : base(value, min, max)
		{
		}
	}

	/// <summary>
	/// Writes a ClampedField as its value; reading fills the existing field, so its range stays the
	/// one the code declares.
	/// </summary>
	public class ClampedFieldConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(ClampedField<>);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			serializer.Serialize(writer, value.GetType().GetProperty("Value").GetValue(value));
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			Type valueType = objectType.GetGenericArguments()[0];
			return Fill(objectType, existingValue, serializer.Deserialize(reader, valueType));
		}

		private static object Fill(Type objectType, object existingValue, object value)
		{
			if (value == null)
			{
				return existingValue;
			}
			if (existingValue == null)
			{
				// No declared range to keep: the value is its own range.
				return Activator.CreateInstance(objectType, value, value, value);
			}
			objectType.GetProperty("Value").SetValue(existingValue, value);
			return existingValue;
		}
	}
}
