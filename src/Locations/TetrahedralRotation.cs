/*
 * Makes an object pop into view and tumble. Awake saves its scale and shrinks it to near zero.
 * Each enable grows it back over a random 0.2 to 1 seconds while snapping it to a new random
 * orientation every 0.2 to 2 seconds. Disabling stops both coroutines.
 */
using System.Collections;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
	public class TetrahedralRotation : MonoBehaviour
	{
		private AnimationCurve scaleCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

		private Vector3 ogScale;

		private void Awake()
		{
			ogScale = transform.localScale;
			transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
		}

		private void OnEnable()
		{
			StartCoroutine(Grow());
			StartCoroutine(RandomRotation());
		}

		private void OnDisable()
		{
			StopAllCoroutines();
		}

		private IEnumerator Grow()
		{
			float duration = Random.Range(0.2f, 1f);
			float elapsedTime = 0f;
			Vector3 initialScale = Vector3.zero;

			while (elapsedTime < duration)
			{
				elapsedTime += Time.deltaTime;
				float t = Mathf.Clamp01(elapsedTime / duration);
				float scaleT = scaleCurve.Evaluate(t);
				transform.localScale = Vector3.LerpUnclamped(initialScale, ogScale, scaleT);
				yield return null;
			}

			transform.localScale = ogScale;
		}

		private IEnumerator RandomRotation()
		{
			while (true)
			{
				float timeT = Random.Range(0, 360f);
				// One random angle scaled by three different factors produces a rotation on all
				// three axes from a single draw.
				Quaternion rot = Quaternion.Euler(timeT * 0.23518f, timeT * 0.4235f, timeT * 0.8923f);
				transform.localRotation = rot;
				yield return new WaitForSeconds(Random.Range(0.2f, 2f));
			}
		}
	}
}
