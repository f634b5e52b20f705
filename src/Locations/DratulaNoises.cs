/*
 * Each public method plays its own fixed FMOD event path as a one-shot at the dratulaTransform
 * position.
 */
using ObraNex.ENA4.Audio;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
	public class DratulaNoises : MonoBehaviour
	{
		[SerializeField, Required] private Transform dratulaTransform;
		
		/// <summary>
		/// These paths have no SerializeField attribute, so they can only be set here in code, not
		/// in the inspector.
		/// </summary>
		private string ghostHouseRef = "event:/NPCs/Voicelines/VL_Dratula_SFX_01_GhostHouse";
		private string fullMoonRef = "event:/NPCs/Voicelines/VL_Dratula_SFX_02_FullMoon";
		private string stormRef = "event:/NPCs/Voicelines/VL_Dratula_SFX_03_Storm";

		public void GhostHouse()
		{
			AudioEvent.PlayOneShotIfDefined(ghostHouseRef, dratulaTransform.position);
		}
		
		public void FullMoon()
		{
			AudioEvent.PlayOneShotIfDefined(fullMoonRef, dratulaTransform.position);
		}
		
		public void Storm()
		{
			AudioEvent.PlayOneShotIfDefined(stormRef, dratulaTransform.position);
		}
	}
}
