/*
 * Picks random values once at start for the animator's float parameters named Offset and Speed,
 * each drawn from its own inspector range, and then removes itself. Start runs a local function
 * that checks which of the two parameters exist. If neither exists it logs a warning and sets
 * nothing; otherwise it sets only the ones present. The component is destroyed either way.
 */
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
	[RequireComponent(typeof(Animator))]
	public class RandomAnimationOffset : MonoBehaviour
	{
		private static readonly int AnimFloatOffset = Animator.StringToHash("Offset");
		private static readonly int AnimFloatSpeed = Animator.StringToHash("Speed");

		[SerializeField] [Tooltip("Chooses value for 'Offset' Parameter in Animator")]
		private Vector2 offsetRange = new Vector2(0f, 1f);

		[SerializeField] [Tooltip("Chooses value for 'Speed' Parameter in Animator")]
		private Vector2 speedRange = new Vector2(1f, 1f);

		private void Start()
		{
			Animator animator = GetComponent<Animator>();

			void SetParameters()
			{
				bool hasOffsetParam = animator.HasParameter(AnimFloatOffset);
				bool hasSpeedParam = animator.HasParameter(AnimFloatSpeed);

				if (!hasOffsetParam && !hasSpeedParam)
				{
					Debug.LogWarning("A \"RandomAnimationOffset\" component was present on \"" + gameObject.name +
					                 "\" but there was no \"Speed\" or \"Offset\" float parameter found on it's animator.\nConsider adding these parameters to the animator or removing the \"RandomAnimationOffset\" component from the game object.",
						gameObject);
					return;
				}

				if (hasOffsetParam)
				{
					float value = Random.Range(offsetRange.x, offsetRange.y);
					animator.SetFloat(AnimFloatOffset, value);
				}

				if (hasSpeedParam)
				{
					float value = Random.Range(speedRange.x, speedRange.y);
					animator.SetFloat(AnimFloatSpeed, value);
				}
			}

			SetParameters();

			// Destroy(this) removes only this component, and the animator keeps the values set
			// above.
			Destroy(this);
		}
	}
}
