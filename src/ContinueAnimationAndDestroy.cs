/*
 * Starts the named animation in Awake but freezes it at its start until Play is called. Play
 * restores the animator's speed, restarts the animation and destroys the object after destroyDelay
 * seconds. When destroyDelay is negative, it waits for the current state's length instead.
 */
using System.Collections;
using UnityEngine;

namespace ObraNex.ENA4
{
	[RequireComponent(typeof(Animator))]
	public class ContinueAnimationAndDestroy : MonoBehaviour
	{
		[SerializeField, Tooltip("The name of the animation in the matching Animation Controller.")]
		private string animationName;

		[SerializeField, Tooltip("The time after which the GameObject will self-destruct (Values less than zero will cue the script to take it from the animation length.")]
		private float destroyDelay = -1;

		private Animator animator;

		private float animatorOldSpeed;

		private void Awake()
		{
			animator = GetComponent<Animator>();
			animator.Play(animationName);
			animatorOldSpeed = animator.speed;
			// A speed of zero holds the state started above on its first frame; the original speed
			// is kept for Play.
			animator.speed   = 0f;
		}

		public void Play()
		{
			animator.speed = animatorOldSpeed;
			animator.Play(animationName);
			// A negative delay means the lifetime comes from the animation, which must be read
			// after the animator has updated.
			if (destroyDelay < 0f) StartCoroutine(DelayedDestroy());
			else Destroy(gameObject, destroyDelay);
		}

		private IEnumerator DelayedDestroy()
		{
			// Waiting to the end of the frame lets the animator enter the state just played, so
			// the length read below is that state's length.
			yield return new WaitForEndOfFrame();
			var animationTime = animator.GetCurrentAnimatorStateInfo(0).length;
			Destroy(gameObject, animationTime);
		}
	}
}
