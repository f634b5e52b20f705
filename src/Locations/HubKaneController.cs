/*
 * Hides Kane at scene start once the purge event has played but before his hub dialogue has been
 * spoken. In every other case he stays active.
 */
using ObraNex.ENA4.Audio;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
	public class HubKaneController : MonoBehaviour
	{
		private const string PurgePlayedKey = "PurgeEventPlayed";
		private const string KaneSpokenKey = "$hub_Kane_Spoken";

		private static bool PurgePlayed => SaveFile.CurrentSave.GetStruct(DataType.Generic, PurgePlayedKey, false);
		private static bool KaneSpoken => SaveFile.CurrentSave.GetStruct(DataType.Dialogue, KaneSpokenKey, false);

		private void Start()
		{
			if (PurgePlayed && !KaneSpoken)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
