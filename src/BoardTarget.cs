/*
 * Lets a board be placed at this spot, grow into a sloped walkable platform over time, then expire
 * or be taken back. PlaceBoard either starts a one-time cinematic that ends in ApplyBoard, or
 * calls ApplyBoard directly. ApplyBoard adds the board to the static PlacedBoards list, sets
 * placed, refreshes colliders, renderer and interactable config through UpdateState, and starts
 * BuildBoard. BuildBoard steps through timed phases that drive the collider, the shader values on
 * the material copied in Start, armature scale, particles and an FMOD event, then counts down the
 * lifespan. RemoveBoard undoes all of this and is also reached from OnDisable and when the
 * lifespan runs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using JetBrains.Annotations;
using ObraNex.ENA4.Rendering;
using ObraNex.ENA4.UI.HUD.Dialogue;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4
{
	/// <summary>
	/// In-world target component for Human Board equipment. 
	/// </summary>
	[PublicAPI]
	public class BoardTarget : MonoBehaviour, IEquipmentTarget
	{
		/// <summary>
		/// Static registry of boards that are currently placed. Subscribe and Unsubscribe keep each
		/// instance in it at most once, and IsPlaced is true while any board anywhere is placed.
		/// </summary>
		public static readonly List<BoardTarget> PlacedBoards = new List<BoardTarget>();

		/// <summary>
		/// Cached IDs for the per-instance material. _Height is animated from 0 to height, _Slope
		/// is set to height / distance, and _FreezeValue runs from 0 to frozenVisualStrength.
		/// </summary>
		private static readonly int HeightID = Shader.PropertyToID("_Height");
		private static readonly int SlopeID = Shader.PropertyToID("_Slope");
		private static readonly int FreezeValueID = Shader.PropertyToID("_FreezeValue");

		/// <summary>
		/// FMOD event for the build sound. Its State parameter is set to 1 when the extension phase
		/// begins and to 2 once the board is fully built.
		/// </summary>
		private const string BoardTargetEventRef = "event:/Player/Equipment/Board/Board_Target";
		private const string BoardTargetEventParamRef = "State";

		/// <summary>
		/// The phases in BuildBoard before extension last 0.21 + 1 + 0.625 = 1.835 s, which matches
		/// the 1.83 s added to the interactable cooldown.
		/// </summary>
		[BoxGroup("Building Properties")]
		[Tooltip("The time it takes for the board to animate to a fully extended state" +
				 " (this does not include the initial animation which accounts for about 2 seconds)")]
		[SerializeField]
		[Range(0f, 30f)]
		private float buildTime = 2f;

		/// <summary>
		/// Horizontal run of the ramp. Together with height it gives the ramp length sqrt(h² + d²)
		/// and the pitch atan(h / d); for height 2 and distance 3 that is about 3.61 m at 33.7°.
		/// The minimum of 1 keeps Slope from dividing by zero.
		/// </summary>
		[BoxGroup("Building Properties")]
		[Tooltip("The distance of the platform")]
		[SerializeField]
		[Range(1f, 30f)]
		private float distance = 3f;

		[BoxGroup("Building Properties")]
		[Tooltip("The height of the platform")]
		[SerializeField]
		[Range(0f, 30f)]
		private float height = 2f;

		[BoxGroup("Building Properties")]
		[Tooltip("How much to scale the built collider width size relative to its standard." +
				 " In practice large values increase the area the player can walk on for difficult platform segments")]
		[SerializeField]
		[Range(1f, 4f)]
		private float widthScaleFactor = 1f;

		/// <summary>
		/// The lower bound is VolatileDuration (3), so the inspector can't set a lifespan shorter
		/// than the shaking period. The countdown only starts once the board is fully built.
		/// </summary>
		[BoxGroup("Building Properties")]
		[Tooltip("How long until the human board will expire after it finishes building. " +
				 "Includes the 3 second period of the board shaking before expiring.")]
		[SerializeField]
		[Range(VolatileDuration, 30f)]
		private float lifespan = 15f;

		/// <summary>
		/// Sets the top of the _FreezeValue range and scales the freeze particle rate, which is 12
		/// per second at 1 and nothing at 0.
		/// </summary>
		[BoxGroup("Special Properties")]
		[Tooltip("How visibly frozen the human board should appear when built.")]
		[SerializeField]
		[Range(0f, 1f)]
		[Label("Brrrrgh Amount")]
		private float frozenVisualStrength;

		[BoxGroup("Special Properties")]
		[Tooltip("Should the head shake when near this hole.")]
		[SerializeField]
		private bool shouldNotGiveHint;

		[BoxGroup("First Plant Cinematic")]
		[Tooltip("When true allows this Board target to play the first plant " +
				 "cinematic when the player places a human board for the first time ever.")]
		[SerializeField]
		private bool supportFirstPlantCinematic = true;

		[BoxGroup("Core Component References")]
		[Tooltip("The interactable which reclaims the board after being placed.")]
		[SerializeField]
		[Required]
		private Interactable interactable;

		[BoxGroup("Core Component References")]
		[Tooltip("Hole visual controller component.")]
		[SerializeField]
		[Required]
		private BoardHoleVisual holeVisual;

		[BoxGroup("Core Component References")]
		[Tooltip("Collider to enable player collisions on when the board is placed.")]
		[SerializeField]
		[Required]
		private BoxCollider collider;

		[BoxGroup("Core Component References")]
		[Tooltip("Collider that gives a buffer to where the board can be placed.")]
		[SerializeField]
		[Required]
		private BoxCollider interactableCollider;

		[BoxGroup("Visual Component References")]
		[SerializeField]
		[Required]
		private Animator animator;

		[BoxGroup("Visual Component References")]
		[SerializeField]
		[Required]
		private SkinnedMeshRenderer renderer;

		[BoxGroup("Visual Component References")]
		[SerializeField]
		[Required]
		private Transform armature;

		[BoxGroup("Visual Component References")]
		[SerializeField]
		[Required]
		private ParticleSystem bloodParticleSystem;

		[BoxGroup("Visual Component References")]
		[SerializeField]
		[Required]
		private ParticleSystem frozenParticleSystem;

		[BoxGroup("First Plant Cinematic")]
		[SerializeField] private Transform firstPlantMoveTarget;
		[BoxGroup("First Plant Cinematic")]
		[SerializeField] private Transform firstPlantLookTarget;

		[BoxGroup("Interactable Values")]
		[SerializeField]
		private string unplacedDialogue;
		[BoxGroup("Interactable Values")]
		[SerializeField]
		private Interactable.InteractableConfig unplacedConfig;
		[BoxGroup("Interactable Values")]
		[SerializeField]
		private Interactable.InteractableConfig placedConfig;

		[BoxGroup("Unity Events")]
		[SerializeField] private UnityEvent onBoardPlaced = new UnityEvent();
		[BoxGroup("Unity Events")]
		[SerializeField] private UnityEvent onBoardRemoved = new UnityEvent();
		[BoxGroup("Unity Events")]
		[SerializeField] private UnityEvent onNoHumanboard = new UnityEvent();

		private const string HasSeenFirstPlantSaveKey = "equip_board_seenFirstPlant";

        /// <summary>
        /// StartAudio kills any previous instance first, so each board tracks at most one build
        /// sound.
        /// </summary>
        private EventInstance buildEventInstance;
		/// <summary>
		/// Captured in Start. Every build stretches only the Y axis, starting from this scale.
		/// </summary>
		private Vector3 armInitScale;
		private Material material;
		private bool placed;
		private bool hovered;

		/// <summary>
		/// Reset to lifespan at the start of each build, counted down only after the build
		/// finishes, and can be cut shorter from outside by SetLifespanLimitRemainingTime.
		/// </summary>
		private float lifespanRemaining;
		/// <summary>
		/// Reusable buffer sized to the freeze system's max particle count, used by
		/// StopFreezeParticles to read and rewrite live particles.
		/// </summary>
		private ParticleSystem.Particle[] particles;

		public bool IsFullBuilt { get; private set; }
		public static bool IsPlaced => PlacedBoards.Count > 0;
		/// <summary>
		/// For height 2 and distance 3 this is about 0.667.
		/// </summary>
		private float Slope => height / distance;
		public Interactable BoardInteractable => interactable;

		/// <summary>
		/// Armature Y scale multiplier at full build. A distance of 2.8 leaves the initial scale
		/// unchanged, and a distance of 3 gives about 1.071.
		/// </summary>
		private float ModelDistance => distance / 2.8f;

		public float FrozenVisualStrength => frozenVisualStrength;
		public bool ShouldHideHint => shouldNotGiveHint;

		/// <summary>
		/// UpdateState runs with placed still false, which hides the collider and mesh and loads
		/// the unplaced config. The placement collider is then set to the full ramp length and
		/// pitch: lerp 1 makes the rotation factor max(1, 0) = 1.
		/// </summary>
		private void Start()
		{
			UpdateState();
			SetColliderBuildProgress(1f, 0f);
			
			// The material is copied and assigned back so that the shader writes below affect only
			// this board's renderer.
			material = new Material(renderer.material);
			renderer.material = material;
			material.SetFloat(HeightID, 0f);
			material.SetFloat(SlopeID, 0f);
			
			armInitScale = armature.localScale;

			particles = new ParticleSystem.Particle[frozenParticleSystem.main.maxParticles];
		}

		/// <summary>
		/// Returns true when the cinematic started, in which case the board is applied when the
		/// cinematic ends, and false when it was applied at once. The save flag is written before
		/// the cinematic, so the cinematic plays once per save.
		/// </summary>
		public bool PlaceBoard()
		{
			if (supportFirstPlantCinematic && !SaveFile.CurrentSave.GetValue<bool>(DataType.Generic, HasSeenFirstPlantSaveKey, false))
			{
				SaveFile.CurrentSave.SetStruct(DataType.Generic, HasSeenFirstPlantSaveKey, true, true);				
				StartCoroutine(FirstPlaceCinematic());
				return true;
			}
			ApplyBoard();
			return false;
		}
		
		/// <summary>
		/// placed must be true before UpdateState so that the collider, renderer and placed config
		/// switch on before BuildBoard starts resizing them.
		/// </summary>
		public void ApplyBoard()
		{
			Subscribe();
			placed = true;
			UpdateState();
			StartCoroutine(BuildBoard());

			animator.Play("Build", -1, 0f);
			onBoardPlaced.Invoke();
		}
		
		/// <summary>
		/// When the board is placed, interacting takes it back. When it isn't, the dialogue runs
		/// only if the text isn't blank and no dialogue is already running, and onNoHumanboard
		/// fires only inside that branch when the inventory lacks the board item.
		/// </summary>
		public void Interact()
		{
			if (placed)
			{
				RemoveBoard();
			}
			else
			{
				if (!string.IsNullOrWhiteSpace(unplacedDialogue) && !HUDDialogue.IsRunning)
				{
					HUDDialogue.StartDialogue(unplacedDialogue, true);
					if (!Inventory.HasItem("equip_board"))
					{
						onNoHumanboard.Invoke();
					}
				}
			}
		}

		/// <summary>
		/// Does nothing when not placed, so calling it from OnDisable or a second time is harmless.
		/// StopAllCoroutines halts BuildBoard at whatever phase it has reached.
		/// </summary>
		public void RemoveBoard()
		{
			if (!placed)
			{
				return;
			}
			Unsubscribe();
			StopAllCoroutines();
			// The blood amount scales with ramp length times 10. For height 2 and distance 3:
			// sqrt(13) ≈ 3.606, giving 36 particles.
			bloodParticleSystem.Emit(Mathf.RoundToInt(Mathf.Sqrt(height * height + distance * distance) * 10f));

			SetFreezeAmount(0f);
			animator.Play("Null", -1, 0f);
			StopFreezeParticles();
			// Fades out, unlike the immediate KillAudio in OnDisable.
			StopAudio();

			placed = false;
			IsFullBuilt = false;
			UpdateState();
			onBoardRemoved.Invoke();
		}

		private void Subscribe()
		{
			if (!PlacedBoards.Contains(this))
			{
				PlacedBoards.Add(this);
			}
		}
		private void Unsubscribe()
		{
			if (PlacedBoards.Contains(this))
			{
				PlacedBoards.Remove(this);
			}
		}

		/// <summary>
		/// Registers for equipment lookup and clears particles left over from before the object was
		/// disabled.
		/// </summary>
		private void OnEnable()
		{
			EquipmentTargets.AddTarget(this);
			bloodParticleSystem.Clear(true);
			frozenParticleSystem.Clear();
		}
		/// <summary>
		/// KillAudio runs first and resets the handle, so the StopAudio inside RemoveBoard finds no
		/// valid instance and returns early.
		/// </summary>
		private void OnDisable()
		{
			EquipmentTargets.RemoveTarget(this);
			Unsubscribe();
			KillAudio();
			RemoveBoard();
		}

		/// <summary>
		/// Switches the interactable collider between a 2 m cube at the origin (unplaced) and a box
		/// along the ramp (placed). The local distance shadows the field and holds the ramp length.
		/// For height 2, distance 3 and width factor 1: size (0.9, 0.6, 3.806), center z -1.803,
		/// pitch 33.69°.
		/// </summary>
		private void UpdateState()
		{
			collider.enabled = placed;
			renderer.enabled = placed;
			holeVisual.UpdateHole(placed);

			float distance = Mathf.Sqrt(height * height + this.distance * this.distance);

			interactableCollider.center = placed
				? new Vector3(0f, -0.2f, -distance / 2f)
				: Vector3.zero; //Move the collider
			interactableCollider.size = placed
				? new Vector3(BaseWidthValue * widthScaleFactor + 0.2f, 0.6f, distance + 0.2f)
				: Vector3.one * 2f;
			interactableCollider.transform.localRotation = placed
				? Quaternion.Euler(Mathf.Rad2Deg * Mathf.Atan(height / this.distance), 0f, 0f)
				: Quaternion.identity;

			interactable.LoadInteractableConfig(placed ? placedConfig : unplacedConfig);
		}

		/// <summary>
		/// The width of the walkable collider before widthScaleFactor is applied. BaseDepthValue is
		/// its thickness, and it also sets the 0.4 s in which SetColliderBuildProgress reaches full
		/// pitch.
		/// </summary>
		private const float BaseWidthValue = 0.7f;
		private const float BaseDepthValue = 0.4f;
		/// <summary>
		/// During heat loss the collider stands pitched 90° while its length grows from 0.25 to
		/// 2.8; t 0.5 gives 1.525.
		/// </summary>
		private void SetColliderPrebuildProgress(float lerpValue)
		{
			float size = Mathf.Lerp(0.25f, 2.8f, lerpValue);
			
			SetColliderSize(size);
			collider.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
			UpdateParticleSystemShape();
		}
		/// <summary>
		/// The length grows from 2.8 to the ramp length. The rotation uses max(lerpValue, totalTime
		/// / 0.4), so the full pitch is reached within 0.4 s even for long build times. With
		/// buildTime 2 and timer 0.2 the length factor is 0.1 but the rotation is already halfway.
		/// </summary>
		private void SetColliderBuildProgress(float lerpValue, float totalTime)
		{
			float size = Mathf.Sqrt(height * height + distance * distance);
			float offsetSize = Mathf.Lerp(2.8f, size, lerpValue);
			
			SetColliderSize(offsetSize);
			float euler = Mathf.Max(lerpValue, Mathf.Clamp01(totalTime / BaseDepthValue));
			collider.transform.localRotation = Quaternion.Lerp(
				Quaternion.identity,
				Quaternion.Euler(Mathf.Rad2Deg * Mathf.Atan(height / distance), 0f, 0f),
				euler);
			
			UpdateParticleSystemShape();
		}

		/// <summary>
		/// Offsetting the center by -size/2 keeps the near edge at the pivot as the box grows along
		/// -Z. The -0.2 in Y is half of BaseDepthValue, which puts the top face at pivot height.
		/// </summary>
		private void SetColliderSize(float size)
		{
			collider.size = new Vector3(BaseWidthValue * widthScaleFactor, BaseDepthValue, size);
			//Distance to the edge of the collider is 1/2 it's + 1/2 it's distance offset
			collider.center = new Vector3(0f, -0.2f, -size / 2f);
		}

		/// <summary>
		/// Both emitters are matched to the collider box. The freeze system uses a tenth of the
		/// thickness (0.04), so it spawns from a thin slab. Neither uses widthScaleFactor.
		/// </summary>
		private void UpdateParticleSystemShape()
		{
			void Update(ParticleSystem system, float depthScaleFactor)
			{
				var shape = system.shape;
				shape.shapeType = ParticleSystemShapeType.Box;
				shape.position = collider.center;
				shape.scale = new Vector3(BaseWidthValue, BaseDepthValue * depthScaleFactor, collider.size.z);
			}

			Update(bloodParticleSystem, 1f);
			Update(frozenParticleSystem, 0.1f);
		}
		/// <summary>
		/// t is clamped, so 0 gives no frost and 1 gives frozenVisualStrength.
		/// </summary>
		private void SetFreezeAmount(float t)
		{
			t = Mathf.Clamp01(t);
			float value = Mathf.Lerp(0f, frozenVisualStrength, t);
			material.SetFloat(FreezeValueID, value);
		}

		private void PlayFreezeParticles()
		{
			var emission = frozenParticleSystem.emission;
			emission.rateOverTime = 12f * frozenVisualStrength;
			
			frozenParticleSystem.Play();
		}

		private void StopFreezeParticles()
		{
			frozenParticleSystem.Stop(false, ParticleSystemStopBehavior.StopEmitting);
			
			//The system doesn't do a great elegant job of clearing particles over time
			//so we can manually do it.
			int particleCount = frozenParticleSystem.GetParticles(particles);
			// Caps each particle's remaining life at a random 4 to 4.15 s so they fade out
			// staggered. Particles that already have less time left are left as they are.
			for (int i = 0; i < particleCount; i++)
			{
				particles[i].remainingLifetime =
					Mathf.Min(
						UnityEngine.Random.Range(4f, 4.15f),
						particles[i].remainingLifetime);
			}
			frozenParticleSystem.SetParticles(particles, particleCount);
		}

		private void ClearFreezeParticles()
		{
			frozenParticleSystem.Clear();
		}

		/// <summary>
		/// If there is no player, the coroutine ends before the try block, so ApplyBoard is not
		/// reached on this path even though PlaceBoard returned true.
		/// </summary>
		private IEnumerator FirstPlaceCinematic()
		{
			if(PlayerCore.Instance == null)
			{
				yield break;
			}

			var mover = PlayerCore.Instance.Mover;
			var viewer = PlayerCore.Instance.Viewer;
			try
			{
				GameContext.SetRestriction(this, GameContext.RestrictContext.Generic);
				mover.SetMoveTarget(firstPlantMoveTarget, 4f, false);
				viewer.SetLookTarget(firstPlantLookTarget, 0.14f);
				yield return new WaitForSeconds(1.29f);
			}
			finally
			{
				// After the 1.29 s wait, the board is applied in the finally block, which also
				// clears the move and look targets and lifts the restriction.
				ApplyBoard();
				mover.ClearMoveTarget(firstPlantMoveTarget);
				viewer.ClearLookTarget(firstPlantLookTarget);
				GameContext.RemoveRestriction(this);
			}
		}

		/// <summary>
		/// Phases: a 0.21 s pause, 1 s of heat loss while the upright collider grows, a 0.625 s
		/// rotation down to flat, then buildTime of extension, then the lifespan loop. Each phase
		/// subtracts its own length from timer, so any overshoot carries into the next phase.
		/// </summary>
		private IEnumerator BuildBoard()
		{
			float timer = 0f;
			lifespanRemaining = lifespan;

			SetColliderPrebuildProgress(0f);
			// Blocks reclaiming until the pre-extension phases and the extension have both
			// finished.
			interactable.SetCooldown(1.83f + buildTime);
			// Sets culling bounds of 2 × (1, height, distance), large enough for the fully
			// stretched mesh before any stretching happens.
			renderer.localBounds = new Bounds(Vector3.zero, new Vector3(1f, height, distance) * 2f);
			material.SetFloat(HeightID, 0f);
			material.SetFloat(SlopeID, Slope);
			
			StartAudio();
			UpdateAudioPosition();

			SetFreezeAmount(0f);
			ClearFreezeParticles();

			armature.localScale = new Vector3(armInitScale.x, armInitScale.y, armInitScale.z);
			while (timer < 0.21f)
			{
				yield return null;
				timer += Time.deltaTime;
			}

			//Initial animation
			timer -= 0.21f;
			//Lose heat over 1 second
			while (timer < 1f)
			{
				yield return null;
				timer += Time.deltaTime;
				float t = Mathf.Clamp01(timer / 1f);
				SetFreezeAmount(t);
				SetColliderPrebuildProgress(t);
				UpdateAudioPosition();
			}
			SetFreezeAmount(1f);

			timer--; //Remove 1 second
			//Wait 0.625 seconds lose heat then rotate to the right orientation
			while (timer < 0.625f)
			{
				yield return null;
				timer += Time.deltaTime;
				collider.transform.localRotation = Quaternion.Lerp(
					Quaternion.Euler(90f, 0f, 0f),
					Quaternion.identity,
					Mathf.Clamp01(timer / 0.625f));
				UpdateAudioPosition();
			}

			timer -= 0.625f;

			//Attempted to have the particles in the init animation, had weird cut off.
			//This works too I guess.
			PlayFreezeParticles();
			SetAudioParamState(1);
			// MoveTowards makes timer land exactly on buildTime. With a buildTime of 0 the loop is
			// skipped and the values after it snap straight to the final state.
			while (timer < buildTime)
			{
				yield return null;
				timer = Mathf.MoveTowards(timer, buildTime, Time.deltaTime);

				armature.localScale = new Vector3(
					armInitScale.x,
					Mathf.Lerp(armInitScale.y, armInitScale.y * ModelDistance, timer / buildTime),
					armInitScale.z);

				material.SetFloat(HeightID, Mathf.Lerp(0f, height, timer / buildTime));
				SetColliderBuildProgress(Mathf.Clamp01(timer / buildTime), timer);
				UpdateAudioPosition();
			}
			SetAudioParamState(2);
			// Snaps every value to its final state in case the last frame stopped short.
			SetColliderBuildProgress(1f, buildTime);

			armature.localScale = new Vector3(armInitScale.x, armInitScale.y * ModelDistance, armInitScale.z);
			material.SetFloat(HeightID, height);
			IsFullBuilt = true;

			// The loop ends when placed goes false or the lifespan hits zero.
			while (placed)
			{
				UpdateAudioPosition();
				lifespanRemaining -= Time.deltaTime;

				// In the last 3 s the armature jitters up to 0.015 per axis. Different sine
				// frequencies per axis keep the motion from repeating in lockstep.
				if (lifespanRemaining <= VolatileDuration)
				{
					const float offsetX = 30f;
					const float offsetY = 26.94f;
					const float offsetZ = 36.22f;
					const float shakeMagnitude = VolatileShakeMagnitude;

					float t = lifespanRemaining * Mathf.PI;
					armature.localPosition = (new Vector3(
						Mathf.Sin(t * offsetX),
						Mathf.Sin(t * offsetY),
						Mathf.Sin(t * offsetZ))) * shakeMagnitude;
				}

				// RemoveBoard stops every coroutine on this board, and yield break ends this one
				// cleanly.
				if (lifespanRemaining <= 0f)
				{
					RemoveBoard();
					yield break;
				}
				
				yield return null;
			}
		}

		private const int VolatileDuration = 3;
		private const float VolatileShakeMagnitude = 0.015f;

		/// <summary>
		/// Can only shorten the remaining time: with 10 s left, a limit of 4 gives 4, while a limit
		/// of 12 leaves 10. BuildBoard resets the value when the next build starts.
		/// </summary>
		public void SetLifespanLimitRemainingTime(float lifespanLimit)
		{
			lifespanRemaining = Mathf.Min(lifespanRemaining, lifespanLimit);
		}

		public void SetHover(bool value)
		{
			hovered = value;
			UpdateState();
		}

		private void OnDrawGizmos()
		{
			Gizmos.DrawIcon(transform.position + Vector3.up * 0.25f, "HumanBoardGizmo.png");
			Gizmos.color = Color.white;
		}

		/// <summary>
		/// Draws the fully built collider in the editor, using the same pitch, length and offset as
		/// SetColliderBuildProgress at progress 1.
		/// </summary>
		private void OnDrawGizmosSelected()
		{
			Gizmos.matrix = transform.localToWorldMatrix * Matrix4x4.TRS(Vector3.zero,
				Quaternion.Euler(Mathf.Rad2Deg * Mathf.Atan(height / distance), 0f, 0f),
				Vector3.one);
			float size = Mathf.Sqrt(height * height + distance * distance);
			Gizmos.DrawWireCube(new Vector3(0f, -0.2f, -size / 2f),
				new Vector3(0.7f * widthScaleFactor, BaseDepthValue, size));
		}

		#region - IEquipmentTarget -

        /// <summary>
        /// Uses the same item key that Interact checks in the inventory. Distance is measured from
        /// this object's pivot.
        /// </summary>
        string IEquipmentTarget.RelatedEquipmentKey => "equip_board";
        float IEquipmentTarget.RelevantRange => 5f;
        float IEquipmentTarget.GetDistanceToTarget(Vector3 sourcePosition) =>
	        Vector3.Distance(sourcePosition, transform.position);

		#endregion

        #region - Audio -

		/// <summary>
		/// KillAudio runs first so an earlier build sound stops at once. If the event is missing,
		/// the handle stays default and the other audio methods return early.
		/// </summary>
		private void StartAudio()
		{
			KillAudio();
			try
			{
				buildEventInstance = RuntimeManager.CreateInstance(BoardTargetEventRef);
				buildEventInstance.start();
			}
			catch (EventNotFoundException e)
			{
				Debug.LogException(e);
			}
		}
		private void StopAudio()
		{
			if (!buildEventInstance.isValid()) return;
			buildEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			buildEventInstance.release();
		}
		private void KillAudio()
		{
			if (!buildEventInstance.isValid()) return;
			buildEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
			buildEventInstance.release();
			buildEventInstance = default;
		}
		private void SetAudioParamState(int value)
		{
			if (!buildEventInstance.isValid()) return;
			buildEventInstance.setParameterByName(BoardTargetEventParamRef, value, true);
		}
		/// <summary>
		/// Places the sound at the point on the collider nearest the main camera, so it tracks the
		/// ramp as it grows.
		/// </summary>
		private void UpdateAudioPosition()
		{
			if (!buildEventInstance.isValid()) return;
			var pos = collider.ClosestPoint(CameraController.MainCamera.transform.position);
			buildEventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(pos));
		}

		#endregion
	}
}
