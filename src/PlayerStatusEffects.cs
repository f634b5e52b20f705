/*
 * Plays the poison screen-space effect while the player's body is in a poison zone and stops it on
 * leaving. The playingPoisonEffect flag makes Play and Stop run only on those transitions, not
 * every frame.
 */
using UnityEngine;
using ObraNex.ENA4.UI;

namespace ObraNex.ENA4
{
	public class PlayerStatusEffects : MonoBehaviour
	{
		[SerializeField]
		private GameObject poisonEffectTemplate;

		private PlayerCore player;

        private bool playingPoisonEffect;

		private void Start()
		{
			player = GetComponent<PlayerCore>();
		}

		private void Update()
		{
			EvaluatePoisonEffect();
		}

		private void EvaluatePoisonEffect()
		{
			bool inPoisonZone = player.BodyRegionObserver.InPoisonZone;
            if (inPoisonZone && !playingPoisonEffect)
            {
                ScreenSpaceEffectManager.FindScreenSpaceEffect(poisonEffectTemplate).Play();
                playingPoisonEffect = true;
            }
            else if (!inPoisonZone && playingPoisonEffect)
            {
                ScreenSpaceEffectManager.FindScreenSpaceEffect(poisonEffectTemplate).Stop();
                playingPoisonEffect = false;
            }
		}
	}
}
