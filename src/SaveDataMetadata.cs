/*
 * Holds a save's creation and last-save timestamps. They are stored in UTC, serialized through the
 * private fields and exposed in local time.
 */
using System;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace ObraNex.ENA4
{
	[System.Serializable]
	[PublicAPI]
	public class SaveDataMetadata
	{
		[JsonIgnore] public DateTimeOffset CreateTime => createTime.ToLocalTime();
		[JsonIgnore] public DateTimeOffset SavedTime => savedTime.ToLocalTime();
		/// <summary>
		/// The default value means the file has never been saved.
		/// </summary>
		[JsonIgnore] public bool HasSavedTime => savedTime != default;

		[JsonProperty] private DateTimeOffset createTime;
		[JsonProperty] private DateTimeOffset savedTime;

		public void SetCreateTimeToNow() => createTime = DateTimeOffset.UtcNow;
		public void SetSavedTimeToNow() => savedTime = DateTimeOffset.UtcNow;
		public void ValidateCreateTime()
		{
			// Older saves without a creation time get the current time.
			if (createTime.Equals(default))
			{
				SetCreateTimeToNow();
			}
		}
	}
}
