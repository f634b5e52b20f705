/*
 * Runs an opening lock for the core area once the player exists. It points the player's view and
 * movement at fixed targets, makes them dizzy, disarms them, plays a screen effect and holds a
 * generic restriction for lockTime seconds. Unlock clears the look and move targets, the dizziness
 * and the disarm. The restriction is lifted only by the timer.
 */
using System.Collections;
using ObraNex.ENA4.UI;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
	public class CoreIntro : MonoBehaviour
	{
		[SerializeField] private float startingDizziness = 5f;
		[SerializeField] private float lockTime = 3.5f;
		[SerializeField] private GameObject screenEffect;
		[SerializeField] private Transform lookAt;
		[SerializeField] private Transform moveTo;

		private IEnumerator Start()
		{
			// Wait until the player loads
			while (PlayerCore.Instance == null)
			{
				yield return null;
			}
			
			PlayerCore player = PlayerCore.Instance;

			player.Viewer.SetLookTarget(lookAt, smoothing: 0.14f);
			player.Mover.SetMoveTarget(moveTo, movespeedOverride: 4f, false);
			
			player.Viewer.DizzyStrength = startingDizziness;
			player.Equipment.SetDisarm(this);
			ScreenSpaceEffectManager.FindScreenSpaceEffect(screenEffect).Play();
			// Equipment slot 0 is selected while the disarm under this owner is still in place.
			player.Equipment.SetActiveEquipmentByArrayIndex(0);

			GameContext.SetRestriction(this, GameContext.RestrictContext.Generic);
			yield return new WaitForSeconds(lockTime);
			GameContext.RemoveRestriction(this);
		}

		public void Unlock()
		{
			PlayerCore player = PlayerCore.Instance;
			if (player != null)
			{
				player.Viewer.ClearLookTarget();
				player.Mover.ClearMoveTarget();
				player.Viewer.DizzyStrength = 0f;
				player.Equipment.UnsetDisarm(this);
			}
		}
	}
}
