/*
 * At each random interval, picks a child animator and, if it is idle in the Nothing state, turns
 * it to a random yaw and plays one of three animations. A busy pick simply waits for the next
 * interval.
 */
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
	public class SeaLegManager : MonoBehaviour
	{
		private static readonly int NoAnim = Animator.StringToHash("Nothing");
		private static readonly int AnimBreach1 = Animator.StringToHash("Breach1");
		private static readonly int AnimBreach2 = Animator.StringToHash("Breach2");
		private static readonly int AnimFloat = Animator.StringToHash("Float");

		private float timeTillFrolick;
		private float frolickTimer = 0;

		private Animator[] seaLegs;
		private Animator targetLeg;

		[SerializeField, MinMaxSlider(0, 100), Tooltip("Minimum and maximum time between frolicks.")]
		private Vector2 frolickTimeBounds = new Vector2(1, 8);

		private void Start()
		{
			seaLegs = GetComponentsInChildren<Animator>();
			// Dividing by leg count means more legs give shorter gaps: with 4 legs the default 1
			// to 8 seconds becomes 0.25 to 2.
			frolickTimeBounds /= seaLegs.Length;

			timeTillFrolick = GetRandomDelayTime(frolickTimeBounds);
		}

		private void Update()
		{
			frolickTimer += Time.deltaTime;

			if (frolickTimer >= timeTillFrolick)
			{
				targetLeg = GetRandomLegAnimator(seaLegs);
				
				if (targetLeg.GetCurrentAnimatorStateInfo(0).shortNameHash == NoAnim)
				{
					// Rotate adds to the current rotation, so the yaw offset accumulates across
					// frolicks.
					targetLeg.transform.Rotate(GetRandomOrientation());
					targetLeg.Play(GetRandomFrolickAnimID());
				}

				frolickTimer = 0;
				timeTillFrolick = GetRandomDelayTime(frolickTimeBounds);
			}
		}

		private int GetRandomFrolickAnimID()
		{
			float roll = Random.value;

			// Rolls below 0.42 pick Breach1, rolls above 0.58 pick Breach2 and the middle 0.16
			// picks Float, so each breach comes up about 42 percent of the time.
			if (roll < 0.42f)
			{
				return AnimBreach1;
			}
			else if (roll > 0.58f)
			{
				return AnimBreach2;
			}
			else
			{
				return AnimFloat;
			}
		}

		private Animator GetRandomLegAnimator(Animator[] legs)
		{
			return legs[(int) Random.Range(0f, legs.Length)];
		}

		private float GetRandomDelayTime(Vector2 bounds)
		{
			return Random.Range(bounds.x, bounds.y);
		}

		private Vector3 GetRandomOrientation()
		{
			return new Vector3(0, Random.Range(-180f, 180f), 0);
		}
	}
}
