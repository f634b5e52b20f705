/*
 * Makes the Skyris blink and change pupil dilation at random intervals while a generic save flag
 * is set. StartBlinking sets that flag, so the effect resumes by itself on later scene loads.
 */
using System.Collections;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
	[RequireComponent(typeof(Animator))]
	public class SkyrisController : MonoBehaviour
	{
		private static readonly int AnimIntDilationState = Animator.StringToHash("DilationState");
		private static readonly int AnimTriggerBlink = Animator.StringToHash("Blink");

		[SerializeField, Tooltip("Key to check if the Skyris should be active.")]
		private string saveKey = "SkyrisActive";
		
		private bool ShouldBlink => SaveFile.CurrentSave.GetValue(DataType.Generic, saveKey, false);
		
		private Animator anim;

		private void Start()
		{
			anim = GetComponent<Animator>();

			if (ShouldBlink)
				StartBlinking();
		}

		public void StartBlinking()
		{
			if (!ShouldBlink)
			{
				SaveFile.CurrentSave.SetStruct(DataType.Generic, saveKey, true, true);
			}

			StartCoroutine(Blink());
			StartCoroutine(Dialate());
		}

		private IEnumerator Blink()
		{
			// Both loops recheck the save flag each pass, so clearing it ends them after their
			// current wait.
			while (ShouldBlink)
			{
				float blinkDelay = Random.Range(1.2f, 8f);
				
				yield return new WaitForSeconds(blinkDelay);
				
				anim.SetTrigger(AnimTriggerBlink);
			}
		}

		private IEnumerator Dialate()
		{
			while (ShouldBlink)
			{
				float dilationDelay = Random.Range(1f, 4f);
				// Integer Range excludes 5, giving a dilation state of 0 to 4, chosen before the
				// wait and applied after it.
				int dilationState = Random.Range(0, 5);
				
				yield return new WaitForSeconds(dilationDelay);
				
				anim.SetInteger(AnimIntDilationState, dilationState);
			}
		}
	}
}
