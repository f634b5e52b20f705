/*
 * Runs the end credits. Awake prepares a hidden background video, and PrepareSequence shows it at
 * playback speed zero. PlaySequence scrolls the credits rect upward over scrollTime seconds under
 * a cutscene restriction and a 16:9 letterbox. Holding the skip action speeds up the scroll, and
 * over the last stretch the music completion parameter and a black overlay fade in together. At
 * the end it hides the credits, starts the next cinematic, releases the restriction and letterbox,
 * and stops the video.
 */
using System.Collections;
using JetBrains.Annotations;
using ObraNex.ENA4.Audio;
using ObraNex.ENA4.Rendering;
using ObraNex.ENA4.UI;
using LMirman.Utilities;
using NaughtyAttributes;
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObraNex.ENA4.Locations
{
	[PublicAPI]
	public class D1GreyCreditsSequence : MonoBehaviour
	{
		private const int CancelSkipActionId = 36;
		private const string CreditsCompletionParameter = "CreditsCompletion";
		
		[SerializeField] private float canvasHeight = 1080f;
		[SerializeField, MinValue(1)] private float scrollTime = 10f;
		[SerializeField] private float skipMultiplier = 8f;
		[SerializeField, Required] private VideoClipBundle creditsBackgroundLoop;
		[SerializeField, Required] private TimelineCinematic nextCinematic;
		[SerializeField, Required] private RectTransform creditsRect;
		[Tooltip("Optional preload of the next video")] [SerializeField] private VideoClipBundle nextCinematicVideo;
		[SerializeField] private UnityEvent onCreditsStart;
		[SerializeField] private UnityEvent onCreditsEnd;

		[SerializeField, BoxGroup("Credits Fade Out")] private FMODUnity.StudioEventEmitter creditsMusic;
		[SerializeField, BoxGroup("Credits Fade Out")] private Image blackOut;
		[SerializeField, BoxGroup("Credits Fade Out")] private AnimationCurve fadeToBlackCurve;
		
		[SerializeField] private CanvasGroup skipInputGroup;
		
		private float skipSuggestionTimer;

		private Player player;
		private ScreenSpaceVideo videoPlayer;

		private void Awake()
		{
			player = ReInput.players.GetPlayer(0);
			// The video is created and prepared in Awake so the clip is ready before the credits
			// begin. Its canvas stays off until PrepareSequence or PlaySequence enables it.
			videoPlayer = ScreenSpaceVideo.Create(HideFlags.None, -10, "Finale Credits Video", AspectRatioFitter.AspectMode.FitInParent);
			videoPlayer.SetClip(creditsBackgroundLoop.GetClip(), true, AspectRatioFitter.AspectMode.FitInParent);
			videoPlayer.Player.Prepare();
			videoPlayer.CanvasComponent.enabled = false;
			creditsRect.gameObject.SetActive(false);
			skipInputGroup.gameObject.SetActive(false);
		}

		public void PrepareSequence()
		{
			videoPlayer.CanvasComponent.enabled = true;
			videoPlayer.Player.playbackSpeed = 0;
			videoPlayer.Player.Play();
		}
		
		public void PlaySequence()
		{
			StartCoroutine(CreditsSequence());
			// StartCoroutine runs the sequence up to its first yield before returning. By the time
			// onCreditsStart fires, the restriction, video and credits are already active.
			onCreditsStart.Invoke();
		}

		private IEnumerator CreditsSequence()
		{
			GameContext.SetRestriction(this, GameContext.RestrictContext.Cutscene);
			LetterboxFilter.SetFit(new LetterboxFilter.FitParameters(16, 9, LetterboxFilter.FitMode.UseEither,
			                                                         Color.black, 0, 0, this));
			
			videoPlayer.CanvasComponent.enabled = true;
			videoPlayer.Player.playbackSpeed = 1;
			videoPlayer.Player.Play();
			creditsRect.gameObject.SetActive(true);
			skipInputGroup.gameObject.SetActive(true);
			SetInputSuggestionTimer(0);
			
			blackOut.gameObject.SetActive(true);

			if (nextCinematicVideo)
			{
				ScreenSpaceVideo.Preload(nextCinematicVideo.GetClip());
			}
			
			float timer = 0f;
			while (timer < scrollTime)
			{
				// The hint's alpha decays in unscaled time. Pressing any other button resets it to
				// 1.5, which keeps the hint fully visible until 0.5 remains, because alpha is the
				// value times two, clamped to 1.
				SetInputSuggestionTimer(skipSuggestionTimer -= Time.unscaledDeltaTime);
				
				if (player.GetButton(CancelSkipActionId))
				{
					SetInputSuggestionTimer(0);
				}
				else if (player.GetAnyButtonDown())
				{
					SetInputSuggestionTimer(1.5f);
				}
				
				// Holding skip advances the scroll at skipMultiplier speed. With the defaults, a
				// 10 second scroll takes 1.25 seconds if skip is held throughout.
				timer += player.GetButton(CancelSkipActionId) ? Time.deltaTime * skipMultiplier : Time.deltaTime;

				float yLerp = Mathf.Clamp01(timer / scrollTime);
				
				// The offset grows linearly from 0 to the rect height plus canvasHeight. For
				// example, a 4000-unit rect is offset by 2540 halfway through.
				creditsRect.anchoredPosition = new Vector2(0, (creditsRect.sizeDelta.y + canvasHeight) * yLerp);

				if (yLerp > 0.91f)
				{
					// Over the last 9% of the scroll, fade runs from 0 to 1. At yLerp 0.955 it is
					// 0.5, and that value drives both the music parameter and the curve-shaped
					// black overlay.
					float fade = Mathf.InverseLerp(0.91f, 1f, yLerp);
					creditsMusic.EventInstance.setParameterByName(CreditsCompletionParameter, fade);
					blackOut.color = Color.Lerp(Color.clear, Color.black, fadeToBlackCurve.Evaluate(fade));
				}
				
				yield return null;
			}
			
			creditsRect.gameObject.SetActive(false);
			skipInputGroup.gameObject.SetActive(false);
			nextCinematic.PlayCutscene();
			
			GameContext.RemoveRestriction(this);
			LetterboxFilter.ClearFit(this);
			videoPlayer.CanvasComponent.enabled = false;

			// The overlay alpha is reset to the curve's starting value so a later run does not
			// begin already black.
			blackOut.color = blackOut.color.SetA(fadeToBlackCurve.Evaluate(0));
			blackOut.gameObject.SetActive(false);

			videoPlayer.Player.Stop();
			
			onCreditsEnd.Invoke();
		}
		
		private void SetInputSuggestionTimer(float value)
		{
			// The stored timer never goes below zero, while the alpha uses the raw value clamped
			// to the 0 to 1 range.
			skipSuggestionTimer = Mathf.Max(value, 0);
			skipInputGroup.alpha = Mathf.Clamp01(value * 2f);
		}
	}
}
