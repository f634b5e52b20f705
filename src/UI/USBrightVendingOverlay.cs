/*
 * Vending machine overlay. Opening replays the pointer intro and every listed animator's Intro.
 * PurchaseMayo and PurchaseCursedItem each record a dialogue-local flag and close the overlay. The
 * pointer uses SetCapsuleInteractableState and SelectPrimary to lock the capsules during its intro
 * and then focus the primary one.
 */
using ObraNex.ENA4.Audio;
using LMirman.Utilities.UI;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
	public class USBrightVendingOverlay : OverlayInterface
	{
		private static readonly int IntroAnimID = Animator.StringToHash("Intro");

		[SerializeField]
		private Animator[] animators = default;
		[SerializeField]
		private USBrightVendingCapsule[] capsules = default;
		[SerializeField, NaughtyAttributes.Required]
		private USBrightVendingCapsule primaryCapsule = default;
		[SerializeField, NaughtyAttributes.Required]
		private USBrightVendingPointer vendingPointer = default;
		[SerializeField, NaughtyAttributes.Required]
		private GameObject cancelInputGuide = default;

		[Header("FMOD Audio Events")]
		[SerializeField]
		private FMODUnity.EventReference overlayOpenEventRef = default;
		[SerializeField]
		private FMODUnity.EventReference overlayCloseEventRef = default;

		protected override void Awake()
		{
			base.Awake();

			// The cancel guide starts hidden. A purchase shows it, and any close request hides it
			// again.
			cancelInputGuide.SetActive(false);
		}
		public override void Open()
		{
			base.Open();

			vendingPointer.PlayIntro();
			AudioEvent.PlayOneShotIfDefined(overlayOpenEventRef);

			foreach (Animator animator in animators)
			{
				// Rebind returns each animator to its default state, so the Intro trigger replays
				// from the start on every opening.
				animator.Rebind();
				animator.SetTrigger(IntroAnimID);
			}
		}
		public override void Close()
		{
			base.Close();

			AudioEvent.PlayOneShotIfDefined(overlayCloseEventRef);
		}

		// Set quest value when purchasing mayo
		public void PurchaseMayo()
		{
			cancelInputGuide.SetActive(true);
			// Marks the mayo purchase as true in the dialogue-local save data before closing.
			SaveFile.CurrentSave.SetStruct(DataType.DialogueLocal, "$local_US_VM_BuyMayo", true, true);
			Close();
		}
		// Set quest value when purchasing cursed item
		public void PurchaseCursedItem()
		{
			cancelInputGuide.SetActive(true);
			SaveFile.CurrentSave.SetStruct(DataType.DialogueLocal, "$local_US_VM_BuyCursedObject", true, true);
			Close();
		}

		public void SetCapsuleInteractableState(bool value)
		{
			foreach (USBrightVendingCapsule capsule in capsules)
				capsule.SetState(value);
		}
		public void SelectPrimary()
		{
			primaryCapsule.Select();
		}

		public override bool RequestClose()
		{
			// Close requests are always accepted here.
			cancelInputGuide.SetActive(false);
			Close();
			return true;
		}
	}
}
