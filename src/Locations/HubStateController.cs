/*
 * Derives a hub progress value from two generic save flags at scene start and stores it in the
 * dialogue save data as 0, 1 or 2, invoking the serialized event when both flags are set.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4.Locations
{
	public class HubStateController : MonoBehaviour
	{
		[SerializeField] private UnityEvent on2SmokeDisabled;

		private const string LonelySmokeKey = "LonelySmokeDisabled";
		private const string CrowdSmokeKey = "CrowdSmokeDisabled";
		private const string HubStateKey = "$HubState";

		private static bool LonelySmokeDisabled => SaveFile.CurrentSave.GetStruct<bool>(DataType.Generic, LonelySmokeKey, false);
		private static bool CrowdSmokeDisabled => SaveFile.CurrentSave.GetStruct<bool>(DataType.Generic, CrowdSmokeKey, false);

		private void Start()
		{
			// Later writes overwrite this one, so the stored value ends as 0 with neither flag
			// set, 1 with one flag and 2 with both.
			if (!LonelySmokeDisabled || !CrowdSmokeDisabled)
			{
				SaveFile.CurrentSave.SetStruct(DataType.Dialogue, HubStateKey, 0, true);
			}
			
			if (LonelySmokeDisabled || CrowdSmokeDisabled)
			{
				SaveFile.CurrentSave.SetStruct(DataType.Dialogue, HubStateKey, 1, true);

				if (LonelySmokeDisabled && CrowdSmokeDisabled)
				{
					on2SmokeDisabled.Invoke();
					SaveFile.CurrentSave.SetStruct(DataType.Dialogue, HubStateKey, 2, true);
				}
			}
		}
	}
}
