/*
 * Shows a sprite that fades in once the player has stood still for more than ten seconds, reaching
 * full opacity at twenty. Any movement starts a faster fade back out. After that, t resets and the
 * component disables itself.
 */
using System.Collections;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
	public class FroggyButtBehaviour : MonoBehaviour
	{
		[SerializeField]
		private SpriteRenderer sr;
		private float t;

        private bool fading;

		public void Update()
		{
            if (fading)
                return;
            
			t = Mathf.Clamp(t, 0f, 20f);

            if (PlayerCore.Instance.Mover.VelocityInputSpace.magnitude == 0f)
            {
                t += Time.deltaTime;
            }
            else if (!fading)
            {
                FadeOut();
            }

            // Alpha is (t-10)/10, so t at 15 gives half opacity and any t below 10 gives none.
            sr.color = new Color(255f, 255f, 255f, (t - 10f) / 10f);
        }

        public void FadeOut()
        {
            StartCoroutine(ForceFade());
        }

        private IEnumerator ForceFade()
        {
            while(t >= 10f)
            {
                yield return new WaitForEndOfFrame();

                fading = true;
                // During the fade-out, t falls ten times faster than it rose, so a full sprite
                // fades in about one second.
                t -= Time.deltaTime * 10;
                sr.color = new Color(255f, 255f, 255f, (t - 10f) / 10f);
            }

            t = 0f;
            enabled = false;
            fading = false;
        }
    }
}
