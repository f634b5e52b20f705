/*
 * Hold-to-charge knife. Pressing the use action fills chargeStrength over timeToCharge seconds,
 * and releasing or losing control resets it to idle. Full charge has two outcomes. If the knife is
 * locked, the charge resets and a blocked dialogue starts. Otherwise the state becomes Charged and
 * the scene changer fires. Charged is terminal: StartCharge, StopCharge and FinishCharge all
 * return early once it is reached. The input-guide context is removed while the action is held and
 * added back on release.
 */
using Rewired;
using TMPro;
using UnityEngine;

namespace ObraNex.ENA4
{
	public class KnifeEquipment : MonoBehaviour
	{
		[SerializeField]
		[Range(0f, 5f)]
		private float timeToCharge = 2.5f;

		[SerializeField]
		private TMP_Text infoText;

		[SerializeField]
		private SceneChanger sceneChanger;

		private const int UseKnifeActionId = 31;

		private Player player;
		private PlayerCore playerCore;
		private ChargeState chargeState = ChargeState.Idle;
		private float chargeStrength = 0f;
		private InputGuide inputGuide;
		
		private void Awake()
		{
			// Requires an InputGuide on the same object.
			inputGuide = GetComponent<InputGuide>();
		}

		private void Start()
		{
			playerCore = transform.root.GetComponent<PlayerCore>();
			player = ReInput.players.GetPlayer(0);
		}

		private void OnEnable()
		{
			// Reset on enable and disable, though a Charged state survives both.
			StopCharge();
		}
		
		private void OnDisable()
		{
			StopCharge();
		}

		private void Update()
		{
			// Update charging state
			if (chargeState == ChargeState.Charging)
				Charge();

			// Update user intent
			if (playerCore.ControlEnabled && player.GetButtonDown(UseKnifeActionId))
			{
				StartCharge();
				inputGuide.RemoveContext();
			}
			else if (!playerCore.ControlEnabled || player.GetButtonUp(UseKnifeActionId))
			{
				StopCharge();
				inputGuide.AddContext();
			}

			// Update info
			infoText.text = $"{chargeState}\n{(chargeState == ChargeState.Charging ? chargeStrength.ToString("P") : string.Empty)}";
		}

		private void StartCharge()
		{
			if (chargeState == ChargeState.Charged) return;

			chargeState = ChargeState.Charging;
			Charge();
		}

		private void StopCharge()
		{
			if (chargeState == ChargeState.Charged) return;

			chargeState = ChargeState.Idle;
			chargeStrength = 0f;
		}
		
		private void FinishCharge()
		{
			if (chargeState == ChargeState.Charged) return;

			// Locked: reset to Idle, and start the dialogue only if none is already running. The
			// guide key below is set in both branches.
			if (playerCore.BodyRegionObserver.IsKnifeLocked)
			{
				StopCharge();
				if (!UI.HUD.Dialogue.HUDDialogue.IsRunning)
				    UI.HUD.Dialogue.HUDDialogue.StartDialogue("Knife_Blocked", true);
			}
			else
			{
				chargeState = ChargeState.Charged;
				sceneChanger.GoToDestination();
				chargeStrength = 1f;
			}
			
			InputGuide.SetSaveKey("knife_guide_use", true);
		}
		
		private void Charge()
		{
			// Example: timeToCharge 2.5 reaches 1 after 2.5 seconds at any frame rate. A
			// timeToCharge of 0 gives an infinite step, and MoveTowards returns 1 at once.
			chargeStrength = Mathf.MoveTowards(chargeStrength, 1f, Time.deltaTime / timeToCharge);

			if (chargeStrength >= 1f)
				FinishCharge();
		}

		private enum ChargeState
		{
			Idle,
			Charging,
			Charged
		}
	}
}
