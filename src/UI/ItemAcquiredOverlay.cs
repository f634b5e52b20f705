using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ObraNex.ENA4.Audio;
using ObraNex.ENA4.Rendering;
using LMirman.Utilities;
using LMirman.Utilities.UI;
using NaughtyAttributes;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
	/// <summary>
	/// Full-screen popup announcing granted items; grants are queued and shown one at a time, and
	/// the overlay cannot be closed externally while a popup runs.
	/// </summary>
	public class ItemAcquiredOverlay : OverlayInterface
	{
		private static readonly int RevealAnimID = Animator.StringToHash("Reveal");
		private static readonly int SkipAnimID = Animator.StringToHash("Skip");

		[Header("Components")]
		[SerializeField, Required]
		private SpriteAnimator itemIconAnimator = default;
		[SerializeField, Required]
		private TMPro.TMP_Text titleTextMesh = default;
		[SerializeField, Required]
		private TMPro.TMP_Text subtitleTextMesh = default;
		[SerializeField, Required]
		private Animator animator = default;

		[Header("Animation Settings")]
		[SerializeField]
		private float animationTime = 1.25f, holdTime = 3f;
		[Header("Item Icon Tween")]
		[SerializeField, Required]
		private RectTransform itemIconRectTransform = default;
		[SerializeField]
		private Vector2 itemIconOffset = new Vector2(0, -768f);
		[SerializeField, Min(0.01f)]
		private float itemIconOffsetTime = 0.5f;
		[SerializeField]
		private Ease itemIconOffsetEase = default;

		[Header("FMOD Audio Events")]
		[SerializeField]
		private FMODUnity.EventReference popupPlayEventRef = default;

		private readonly Queue<Item> notifications = new Queue<Item>();

		/// <summary>
		/// Counts consecutive frames where a popup may start; -1 marks that one was just started
		/// this frame.
		/// </summary>
		private int safeFrames;
		private bool popupRunning;

		private Player player;
		private IEnumerator popupRoutine;

		public override bool RevealInput => false;

		protected override void Awake()
		{
			base.Awake();

			player = ReInput.players.GetPlayer(0);

			animator.enabled = false;
		}
		private void OnEnable()
		{
			SaveDataPlayerInventory.OnItemGranted += PlayerInventoryOnItemGranted;
		}
		private void OnDisable()
		{
			SaveDataPlayerInventory.OnItemGranted -= PlayerInventoryOnItemGranted;
			(popupRoutine as System.IDisposable)?.Dispose();
		}
		private void Update()
		{
			// The player must be controllable for two frames in a row before a popup starts, so a
			// one-frame context change caused by input does not trigger it.
			bool shouldRun = notifications.Count > 0 &&
				!popupRunning && GameContext.CanControlPlayer;

			// Force safe frames before starting popup, this is often due to 
			// the player input causing a context change that visually gets flagged as the player in a safe state
			if (shouldRun)
			{
				// Increment every frame
				safeFrames++;
				
				// When safe frames exceed the amount it should run
				if (safeFrames >= 2)
				{
					// Run the next notification in queue
					PlayPopup(notifications.Dequeue());
					// Disable the structure until notifications.Count == 0
					safeFrames = -1;
				}
			}
			else
			{
				safeFrames = 0;
			}
		}
		private void PlayerInventoryOnItemGranted(SaveDataPlayerInventory inventory, Item item, int initialCount, int currentCount)
		{
			// Only items whose large popup context is Always, or OnFirstGrant when the count goes
			// from zero to at least one, are queued.
			Item.NotifyContext context = item.LargePopupContext;
			// Always notify on every grant
			bool spawnNotification = context == Item.NotifyContext.Always;
			// Or if it's first grant
			if (context == Item.NotifyContext.OnFirstGrant &&
				initialCount == 0 && currentCount >= 1)
			{
				spawnNotification = true;
			}

			// Add this item grant result to the queue to be collected one by one
			if (spawnNotification)
				notifications.Enqueue(item);
		}
		private void PlayPopup(Item item)
		{
			// Requeues instead of stacking coroutines; the item goes to the back of the queue.
			if (popupRunning)
			{
				notifications.Enqueue(item);
				return;
			}

			popupRoutine = RunPopup(item);
			StartCoroutine(popupRoutine);
		}
		private IEnumerator RunPopup(Item item)
		{
			// Setup
			popupRunning = true;
			// The finally block resets state and closes the overlay even if the object is
			// disabled mid-popup, as OnDisable disposes the routine.
			try
			{
				AudioEvent.PlayOneShotIfDefined(popupPlayEventRef);

				GameOverlays.Instance.SetActiveInterface(this);
				animator.enabled = true;

				// Trigger
				animator.SetTrigger(RevealAnimID);

				// Play animation for item
				itemIconAnimator.Play(item.PopupItemAnimation);

				titleTextMesh.text = item.AcquireTitle;
				subtitleTextMesh.text = item.AcquireSubtitle;

				// Update tween settings
				itemIconRectTransform.anchoredPosition = this.itemIconOffset;

				// Middle loop waits until hold timer is done
				float holdTimer = 0;
				while (holdTimer < this.animationTime)
				{
					// Skip input is ignored for the first 0.25 seconds so the press that caused
					// the grant does not skip the reveal.
					if (holdTimer >= 0.25f && GetButtonDown())
					{
						animator.SetTrigger(SkipAnimID);
						break;
					}

					yield return null;
					holdTimer += Time.deltaTime;
				}

				// Middle loop waits until hold timer is done
				holdTimer = 0;
				while (holdTimer < this.holdTime)
				{
					// Skipping is blocked until the icon slide has finished.
					if (holdTimer >= itemIconOffsetTime && GetButtonDown())
					{
						animator.SetTrigger(SkipAnimID);
						break;
					}

					// With an offset time of 0.5 and a hold timer of 0.25, t is 0.5 before easing;
					// t stays at 1 once the slide is done.
					float t = Mathf.Clamp01(holdTimer / itemIconOffsetTime);
					float easedT = DOVirtual.EasedValue(0f, 1f, t, itemIconOffsetEase);
					itemIconRectTransform.anchoredPosition = Vector2.LerpUnclamped(this.itemIconOffset, Vector2.zero, easedT);

					yield return null;
					holdTimer += Time.deltaTime;
				}
			}
			// Cleanup
			finally
			{
				itemIconRectTransform.anchoredPosition = Vector2.zero;
				animator.enabled = false;
				popupRunning = false;
				popupRoutine = null;
				Close();
			}
		}
		private bool GetButtonDown()
		{
			return player.GetButtonDown(AL.UICancel) ||
				player.GetButtonDown(AL.Cancel) ||
				player.GetButtonDown(AL.Confirm);
		}
		/// <summary>
		/// Refuses while a popup is running so other close requests cannot cut it short.
		/// </summary>
		public override bool RequestClose()
		{
			if (popupRunning)
				return false;

			Close();
			return true;
		}
	}
}
