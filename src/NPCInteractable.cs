/*
 * Runs a conversation with an NPC. When triggered, RunDialogue pushes this character's chatter
 * settings, variables, subject and move location into the shared HUD dialogue state, starts the
 * dialogue, and subscribes to the static DialogueEnded event. The subscribed flag guards against
 * double subscription and keeps the SetFacePlayer coroutine looping. HUDDialogue_DialogueEnded
 * clears that flag, stops the talking animation, fires the optional end trigger and shows a hidden
 * visual again. The public animation helpers let outside code drive this character's Animator and
 * ShapeKeyAnimator.
 */
using System.Collections;
using FMODUnity;
using ObraNex.ENA4.Rendering;
using ObraNex.ENA4.UI;
using ObraNex.ENA4.UI.HUD.Dialogue;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
	[AddComponentMenu("ENA/NPC Interactable")]
	public class NPCInteractable : Interactable
	{
		/// <summary>
		/// Hashed once so the trigger can be reset, queried and set by id.
		/// </summary>
		private static readonly int DialogueEndAnimTriggerID = Animator.StringToHash("On Dialogue End");

		#region Serialized Fields

		[Header("NPC Attributes")]
		[SerializeField]
		private NPCVariablesAsset npcVariables = default;

		[SerializeField] private string startNode = "Start";

		[Tooltip("Wait to actually begin dialogue until the player position and aim has been established.")]
		[SerializeField] 
		private bool waitForPlayerReady = true;

		[Header("Dialogue Events")]
		[SerializeField]
		private DialogueEventRunner.DialogueEvent[] npcEvents = new DialogueEventRunner.DialogueEvent[0];

		#region Visual Properties

		[Header("Visual Properties")]
		[Tooltip("Automatically hide the character at the beginning of dialogue.")]
		[SerializeField]
		private bool hideCharacter = false;

		[SerializeField]
		private GameObject characterVisual = default;

		[Tooltip("If the player should face the subject of conversation.")]
		[SerializeField]
		private bool faceSubject = true;

		[SerializeField]
		[ShowIf(nameof(faceSubject))]
		private Transform subjectOverride;

		[SerializeField]
		[ShowIf(nameof(setPlayerFovOverride))]
		[Range(5f, 120f)]
		private float playerFovOverrideValue = 75f;

		[SerializeField] private Transform moveLocation;

		[SerializeField]
		[Tooltip("The animator for this character. Will automatically be found if one is not specified so this field is not required.")]
		private Animator animator;

		[SerializeField]
		[Tooltip("When true: set an FOV override on the player immediately when this npc is interacted with.")]
		private bool setPlayerFovOverride = false;

		#endregion

		#region Rotation Options

		[Header("NPC Dialogue Rotation Options")]
		[Tooltip("How the npc should set its rotation during dialogue")]
		[SerializeField]
		private NPCRotateMode rotateMode = NPCRotateMode.None;

		[Tooltip("When true will only face the player at horizontal eye level (in practice only rotates along the y rotation axis).")]
		[ShowIf(nameof(UseRotateToPlayer))]
		[SerializeField]
		private bool rotateModeLockHorizon = true;
		private bool UseRotateToPlayer => rotateMode != NPCRotateMode.None;

		[Tooltip("When true will rotate back to the position before dialogue started after it has concluded.")]
		[ShowIf(nameof(UseRotateToPlayer))]
		[SerializeField]
		private bool rotateModeReturnToOriginal = true;
		
		private enum NPCRotateMode
		{
			None,
			FacePlayer,
			FacePlayerImmediate
		}

		#endregion

		#region NPC Chatter

		[Header("NPC Chatter")]
		[SerializeField]
		[Tooltip("The default chatter state when dialogue with this NPC begins. When true will play chatter event when characters are output from typewriter.")]
		private bool useChatter = true;

		[Tooltip("The default chatter event to set when dialogue with this NPC begins. This is not required.")]
		[SerializeField]
		private EventReference chatterEventRef = default;
		#endregion

		#endregion

		/// <summary>
		/// On top of the base conditions, interaction is refused while any dialogue is running,
		/// when there is no player instance, or when the player's current transformation cannot
		/// communicate.
		/// </summary>
		public override bool IsReady => base.IsReady 
		                                && !HUDDialogue.IsRunning 
		                                && PlayerCore.Instance != null 
		                                && PlayerCore.Instance.Transformation.CanCommunicate;

		/// <summary>
		/// True from the first RunDialogue until DialogueEnded fires. It is the loop condition of
		/// SetFacePlayer, so clearing it is what ends or reverses the rotation.
		/// </summary>
		private bool subscribed = false;

		private ShapeKeyAnimator shapeKeyAnimator;

		private TalkingAnimator talkingAnimator;
		private DialogueEventRunner dialogueEventRunner;

		/// <summary>
		/// The Animator is looked for in order: the serialized field, then this object, then
		/// characterVisual. A TalkingAnimator is added to whichever object owns the animator that
		/// was found.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			
			shapeKeyAnimator = GetComponent<ShapeKeyAnimator>();
			if (!animator)
			{
				animator = GetComponent<Animator>();
			}

			if (animator == null && characterVisual != null)
			{
				animator = characterVisual.GetComponent<Animator>();
			}

			if (animator != null)
			{
				talkingAnimator = animator.gameObject.AddComponent<TalkingAnimator>();
			}
			
			dialogueEventRunner = GetComponent<DialogueEventRunner>();
			// The event runner is only fetched or added when there are events to load, so with an
			// empty npcEvents the field may stay null.
			if (npcEvents.Length > 0)
			{
				if (dialogueEventRunner == null) dialogueEventRunner = gameObject.AddComponent<DialogueEventRunner>();
				
				dialogueEventRunner.LoadEventList(npcEvents);
			}
		}

		protected override void OnTrigger()
		{
			RunDialogue(startNode);
		}

		public void StartDialogue(string targetNode)
		{
			NotifyOnTrigger();
			RunDialogue(targetNode);
		}

		/// <summary>
		/// Passing active false here skips the wait for the player to be ready.
		/// </summary>
		public void StartDialoguePassive(string targetNode)
		{
			NotifyOnTrigger();
			RunDialogue(targetNode, false);
		}

		/// <summary>
		/// All HUD settings are applied before the start call, so they are in place when the
		/// dialogue begins.
		/// </summary>
		private void RunDialogue(string targetNode, bool active = true)
		{
			HUDDialogue.Instance.SetUseChatter(useChatter);
			HUDDialogue.Instance.SetChatterEvent(useChatter ? chatterEventRef.Guid : default);
			NPCVariables.LoadAsset(npcVariables);
			HUDDialogue.Instance.TargetCharacter = this;
			HUDDialogue.SetInitialSubject(GetSubject());
			HUDDialogue.SetMoveLocation(moveLocation);

			// Clearing the end trigger first keeps one left set by an earlier dialogue from firing
			// as soon as this one begins.
			if (GetShouldSetDialogueEndTrigger())
			{
				animator.ResetTrigger(DialogueEndAnimTriggerID);
			}

			// Only an active start can wait for the player. Passive starts, or a false
			// waitForPlayerReady, go straight to StartDialogue with the active flag passed
			// through.
			if (waitForPlayerReady && active)
			{
				HUDDialogue.StartCharacterDialogue(targetNode);
			}
			else
			{
				HUDDialogue.StartDialogue(targetNode, active);
			}
			
			if (talkingAnimator)
			{
				talkingAnimator.SetShouldAnimate(true);
			}

			if (setPlayerFovOverride && PlayerCore.Instance != null)
			{
				PlayerCore.Instance.Viewer.SetFOVOverride(playerFovOverrideValue);
			}
			
			// Re-entering while this NPC's dialogue is still running updates the HUD state and
			// restarts talking. It skips hiding, resubscribing and starting another rotation, so
			// the handler is attached at most once.
			if (!subscribed)
			{
				if (hideCharacter)
				{
					SetCharacterVisualState(false);
				}

				HUDDialogue.DialogueEnded += HUDDialogue_DialogueEnded;
				subscribed = true;
				// isFacingPlayer blocks a second coroutine while an earlier one is still turning
				// back to its start rotation.
				if (rotateMode != NPCRotateMode.None && !isFacingPlayer)
				{
					StartCoroutine(SetFacePlayer());
				}
			}
		}

		private Transform GetSubject()
		{
			if (!faceSubject) return null;
			return subjectOverride != null ? subjectOverride : transform;
		}

		/// <summary>
		/// Both the reset at start and the set at the end go through this check. Characters with no
		/// animator, no controller, or no such trigger are skipped.
		/// </summary>
		private bool GetShouldSetDialogueEndTrigger()
		{
			if (animator == null || animator.runtimeAnimatorController == null) return false;

			return animator.HasParameter(DialogueEndAnimTriggerID, AnimatorControllerParameterType.Trigger);
		}

		/// <summary>
		/// Unsubscribing and clearing subscribed lets the next RunDialogue subscribe again, and
		/// lets SetFacePlayer leave its loop.
		/// </summary>
		private void HUDDialogue_DialogueEnded()
		{
			if (talkingAnimator)
			{
				talkingAnimator.SetShouldAnimate(false);
			}

			if (GetShouldSetDialogueEndTrigger())
			{
				animator.SetTrigger(DialogueEndAnimTriggerID);
			}

			if (hideCharacter) SetCharacterVisualState(true);
			HUDDialogue.DialogueEnded -= HUDDialogue_DialogueEnded;

			subscribed = false;
		}

		private bool isFacingPlayer;

		/// <summary>
		/// The start rotation is captured before turning so it can be restored afterwards.
		/// </summary>
		private IEnumerator SetFacePlayer()
		{
			if (isFacingPlayer) yield break;
			if (!UseRotateToPlayer) yield break;
            
			isFacingPlayer = true;
			Quaternion initialRotation = transform.rotation;

			try
			{
				if (rotateMode == NPCRotateMode.FacePlayerImmediate)
				{
					while (subscribed)
					{
						transform.rotation = GetLookGoal();
						yield return null;
					}
				}
				else if (rotateMode == NPCRotateMode.FacePlayer)
				{
					// When returning is enabled, the loop keeps running after the dialogue ends
					// until the NPC is within 0.1 degrees of its start rotation. Otherwise it
					// stops as soon as subscribed is false.
					while (subscribed || (rotateModeReturnToOriginal && Quaternion.Angle(transform.rotation, initialRotation) > 0.1f))
					{
						float factor = Quaternion.Angle(transform.rotation, subscribed ? GetLookGoal() : initialRotation) / 180f;
						// Speed is in degrees per second. At 90 degrees, factor 0.5 gives sin(π/4)
						// ≈ 0.707, plus 0.02, times 420 ≈ 305. Near zero angle it bottoms out at
						// 0.02·420 = 8.4, so the turn still finishes.
						float rotSpeed = (Mathf.Sin(Mathf.Clamp01(factor) * Mathf.PI / 2f) + 0.02f) * 420f;
						transform.rotation = 
							Quaternion.RotateTowards(transform.rotation, subscribed ? GetLookGoal() : initialRotation, Time.deltaTime * rotSpeed);
						yield return null;
					}
				}
			}
			finally
			{
				// Snapping here also covers immediate mode, which has no gradual return, and
				// closes the last gap of up to 0.1 degrees.
				isFacingPlayer = false;
				if (rotateModeReturnToOriginal)
				{
					transform.rotation = initialRotation;
				}
			}
		}

		private Quaternion GetLookGoal()
		{
			Vector3 viewPosition = PlayerCore.Instance.Mover.ViewPosition;
			// Moving the target to the NPC's own height leaves only yaw, so the NPC does not tilt
			// toward the player's eye height.
			if (rotateModeLockHorizon)
			{
				viewPosition.y = transform.position.y;
			}
			
			return Quaternion.LookRotation(viewPosition - transform.position);
		}

		public void SetCharacterVisualState(bool value)
		{
			if (characterVisual)
				characterVisual.SetActive(value);
		}

		/// <summary>
		/// This and each helper below log a warning and do nothing when its component is absent.
		/// </summary>
		public void PlayShapeKeyAnimation(string key)
		{
			if (shapeKeyAnimator)
				shapeKeyAnimator.PlayAnimation(key);
			else
				Debug.LogWarning($"Tried to play shape key animation but no animator was available.");
		}

		public void StopShapeKeyAnimation(string key)
		{
			if (shapeKeyAnimator)
				shapeKeyAnimator.StopAnimation(key);
			else
				Debug.LogWarning($"Tried to stop shape key animation but no animator was available.");
		}

		public void PlayAnimation(string key, int layer = -1, float time = 0)
		{
			if (animator)
				animator.Play(key, layer, time);
			else
				Debug.LogWarning($"Tried to play animation but no animator was available.");
		}

		public void SetAnimatorInteger(string name, int value)
		{
			if (animator)
				animator.SetInteger(name, value);
			else
				Debug.LogWarning($"Tried to set animation integer but no animator was available.");
		}

		public void SetAnimatorBool(string name, bool value)
		{
			if (animator)
				animator.SetBool(name, value);
			else
				Debug.LogWarning($"Tried to set animation bool but no animator was available.");
		}

		public void SetAnimatorTrigger(string name)
		{
			if (animator)
				animator.SetTrigger(name);
			else
				Debug.LogWarning($"Tried to set animation trigger but no animator was available.");
		}

		public void ResetAnimatorTrigger(string name)
		{
			if (animator)
				animator.ResetTrigger(name);
			else
				Debug.LogWarning($"Tried to reset animation trigger but no animator was available.");
		}

		/// <summary>
		/// Removes the static handler if it is still attached, so a destroyed NPC is not called
		/// back when a running dialogue ends.
		/// </summary>
		private void OnDestroy()
		{
			if (subscribed)
			{
				HUDDialogue.DialogueEnded -= HUDDialogue_DialogueEnded;
			}
		}
	}
}
