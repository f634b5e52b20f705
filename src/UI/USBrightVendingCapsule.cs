/*
 * Hold-to-submit vending capsule button. While it is the selected, interactable UI object, it
 * grows, slides its preview panel open, and fills a submit image as Confirm or a pointer is held.
 * Filling completes after timeToSubmit seconds and fires onSubmit. Each frame Update moves three
 * timers toward their targets, and SetAnimationValues maps those timers onto the visuals.
 */
using FMODUnity;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
	[RequireComponent(typeof(Selectable), typeof(RectTransform))]
	public class USBrightVendingCapsule : MonoBehaviour,
		IPointerEnterHandler, IPointerDownHandler, IPointerUpHandler
	{
		[Header("Input Mechanics")]
		[SerializeField, Range(0f, 2f)]
		private float timeToSubmit = 0.35f;
		[SerializeField]
		private UnityEngine.Events.UnityEvent onSubmit = default;

		[Header("Animation - Submit")]
		[SerializeField]
		private Image submitImage = default;
		[Header("Animation - Scaling")]
		[SerializeField, Range(0.01f, 5f)]
		private float scalingAnimationTiming = 0.2f;
		[SerializeField]
		private Vector3 maxAnimationScale = default;
		[Header("Animation - Panel")]
		[SerializeField]
		private RectTransform previewPanelRectTransform = default;
		[SerializeField, Range(0.01f, 5f)]
		private float panelAnimationTiming = 0.2f;
		[SerializeField, Range(0f, 5f)]
		private float panelAnimationOffset = 0.2f;
		[SerializeField]
		private float panelAnimationClosed = -384f;
		[SerializeField]
		private float panelAnimationOpen = 128f;

		[Header("FMOD Audio Events")]
		[SerializeField]
		private StudioEventEmitter capsulePressEventEmitter = default;

		private Selectable selectable;
		private RectTransform rectTransform;
		private Rewired.Player player;

		private float scaleTimer, panelTimer;
		private bool isInputting;
		private float inputTimer;

		private void Awake()
		{
			selectable = GetComponent<Selectable>();
			rectTransform = GetComponent<RectTransform>();
		}
		private void Start()
		{
			player = Rewired.ReInput.players.GetPlayer(0);
		}
		private void OnEnable()
		{
			// Resetting the timers and applying them at once shows the capsule in its resting pose
			// on enable instead of mid-animation.
			scaleTimer = 0f;
			panelTimer = 0f;
			isInputting = false;
			inputTimer = 0f;

			SetAnimationValues();
		}

		private void Update()
		{
			bool isSelected = GetIsSelected();
			if (isInputting)
			{
				// Stop isInputting when deselected
				if (!isSelected || player.GetButtonUp(AL.Confirm))
					StopInput();
			}

			// Start input on down input
			if (isSelected && player.GetButtonDown(AL.Confirm))
				StartInput();

			// Advance timers
			scaleTimer = Mathf.MoveTowards(scaleTimer,
				isSelected ? scalingAnimationTiming : 0f, Time.deltaTime);
			panelTimer = Mathf.MoveTowards(
				panelTimer,
				isSelected ? panelAnimationTiming + panelAnimationOffset : 0f,
				Time.deltaTime);
			// The fill charges at real speed but drains four times faster. With timeToSubmit 0.35,
			// a release at 0.2 seconds empties the fill in 0.05 seconds.
			inputTimer = Mathf.MoveTowards(inputTimer,
				isInputting ? timeToSubmit : 0f, isInputting ? Time.deltaTime : Time.deltaTime * 4f);

			// Set animation values
			SetAnimationValues();

			// Submission input
			if (isInputting && inputTimer >= timeToSubmit)
			{
				// Input stops before onSubmit fires, so the press sound ends and another
				// submission needs a fresh press.
				StopInput();
				onSubmit.Invoke();
			}
		}
		private void SetAnimationValues()
		{
			// Ease-out cubic: a fill of 0.5 becomes 1 - 0.5³ = 0.875, so the image fills fast and
			// then slows.
			float GetAnimationCurve(float t) { t = Mathf.Clamp01(t); return 1f - Mathf.Pow(1f - t, 3); }

			// Scale transform
			rectTransform.localScale = Vector3.Lerp(Vector3.one, maxAnimationScale, Mathf.Clamp01(scaleTimer / scalingAnimationTiming));

			// Open/close panel
			float animT = Mathf.Clamp01((panelTimer - panelAnimationOffset) / panelAnimationTiming);
			previewPanelRectTransform.anchoredPosition = new Vector2(Mathf.Lerp(panelAnimationClosed, panelAnimationOpen, animT), 0f);
			submitImage.fillAmount = GetAnimationCurve((inputTimer / timeToSubmit));
		}
		private bool GetIsSelected()
		{
			return selectable.interactable &&
				EventSystem.current.currentSelectedGameObject == gameObject;
		}
		
		public void Select()
		{
			selectable.Select();
		}
		public void SetState(bool value)
		{
			selectable.interactable = value;
		}

		public void StartInput()
		{
			isInputting = true;
			capsulePressEventEmitter.Play();
		}
		public void StopInput()
		{
			isInputting = false;
			capsulePressEventEmitter.Stop();
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			Select();
		}

		/// <summary>
		/// Pointer down selects the capsule and starts the hold. Update then keeps the hold going
		/// only while the capsule stays selected.
		/// </summary>
		public void OnPointerDown(PointerEventData eventData)
		{
			Select();
			StartInput();
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			StopInput();
		}
	}
}
