/*
 * Hides this object at scene start once the crowd smoke flag is set, unless the dialogue save
 * shows the man was already spoken to; in that case the animator jumps straight to Idle.
 */
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
	public class HubSuspiciousManController : MonoBehaviour
	{
		[SerializeField] private Animator controller;

		private const string CrowdSmokeKey = "CrowdSmokeDisabled";
		private const string SusSpokenKey = "$hub_susMan_Spoken";

		private static bool CrowdSmokeDisabled => SaveFile.CurrentSave.GetStruct<bool>(DataType.Generic, CrowdSmokeKey, false);
		private static bool SusManSpoken => SaveFile.CurrentSave.GetStruct<bool>(DataType.Dialogue, SusSpokenKey, false);

		private void Start()
		{
			if (CrowdSmokeDisabled && !SusManSpoken)
			{
				gameObject.SetActive(false);
			}

			if (SusManSpoken && controller != null)
			{
				controller.Play("Idle");
			}
		}
	}
}
