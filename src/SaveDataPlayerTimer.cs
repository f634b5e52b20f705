/*
 * Accumulates play time in three ways: scaled frame time, unscaled frame time and a count of
 * physics ticks, all serialized with the save.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace ObraNex.ENA4
{
	[System.Serializable]
	public class SaveDataPlayerTimer
	{
		public enum Category
		{
			ИгровоеВремя,
			РеальноеВремя,
			Симуляция
		}
		
		[JsonProperty] private double totalGameTime = 0;
		[JsonProperty] private double totalGameTimeRealtime = 0;
		[JsonProperty] private long totalPhysicsTicks = 0;

		public void IncrementFrame()
		{
			totalGameTime += Time.deltaTime;
			totalGameTimeRealtime += Time.unscaledDeltaTime;
		}

		public void IncrementPhysics()
		{
			totalPhysicsTicks++;
		}

		public double GetTimeElapsed(Category category)
		{
			// Симуляция is derived from the tick count and the current fixedDeltaTime, so 3000
			// ticks at 0.02 s give 60 s; changing the step also rescales past ticks.
			return category switch
			{
				Category.ИгровоеВремя => totalGameTime,
				Category.РеальноеВремя => totalGameTimeRealtime,
				Category.Симуляция => totalPhysicsTicks * Time.fixedDeltaTime,
				_ => throw new System.ArgumentOutOfRangeException(nameof(category), category, null)
			};
		}
	}
}
