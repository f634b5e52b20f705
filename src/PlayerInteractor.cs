/*
 * Picks which Interactable the player is aiming at and passes the Interact button to it.
 * FixedUpdate chooses the target through a chain of physics queries cast from the main camera.
 * Update sends key down, up and held events to that target, or plays the fail sound when Interact
 * is pressed with no target. Update also drives the screen interaction queue, executing the
 * pending entry once its delay passes or, when it allows manual execution, on an Interact press.
 * Every target assignment goes through SetTarget, which resets the previous target when it
 * changes.
 */
using System;
using FMODUnity;
using ObraNex.ENA4.Rendering;
using UnityEngine;
using ActionID = RewiredConsts.ActionID;

namespace ObraNex.ENA4
{
    public class PlayerInteractor : MonoBehaviour
    {
        private const string InteractSucceedEventRef = "event:/UI/Overlays/HUD/ui_interactor_interact";
        private const string InteractFailedEventRef = "event:/UI/Overlays/HUD/ui_interactor_fail";

        /// <summary>
        /// Starts with an empty handler, so invoking it never needs a null check.
        /// </summary>
        public event Action InteractionUpdated = () => {};
        public Interactable Target { get; private set; }

        /// <summary>
        /// Static, so all instances share one 32-slot buffer; overlaps beyond 32 are not seen.
        /// </summary>
        private static readonly Collider[] OverlapColliders = new Collider[32];
        private RaycastHit physicalHit;
        private RaycastHit bufferHit;
        private RaycastHit triggerHit;
        private PlayerCore player;
        private int raycastLayerMask;
        private int overlapLayerMask;
        /// <summary>
        /// How long the current pending entry has waited; reset whenever it executes or the queue
        /// is empty.
        /// </summary>
        private float pendingInteractionTimer;
        private const float MaxDistance = 100f;

        #region MonoBehaviour Methods
        private void Start()
        {
            player = GetComponent<PlayerCore>();
            // The buffer layer is used both by the second raycast and by the final sphere overlap.
            overlapLayerMask = LayerMask.GetMask("Interactable Buffer");
            raycastLayerMask = Physics.DefaultRaycastLayers;
        }

        private void Update()
        {
            // Pending interaction
            ScreenInteraction pendingInteraction = ScreenInteractionQueue.PendingInteraction;
            // Progress the current pending interaction
            if(pendingInteraction != null)
            {
                pendingInteractionTimer += Time.deltaTime;
                // Either a manual press, when the entry allows it, or the elapsed time reaching
                // executeAfter triggers execution.
                if((pendingInteraction.canExecuteManually && player.Input.GetButtonDown(ActionID.Interact)) || pendingInteractionTimer >= pendingInteraction.executeAfter)
                {
                    // Execute interaction!
                    ScreenInteractionQueue.ExecutePendingInteraction();
 
                    // Reset
                    pendingInteractionTimer = 0f;
                }
            }
            else
            {
                // Setup pending interaction timer
                pendingInteractionTimer = 0f;
            }

            // Handle no target case
            if(Target == null)
            {
                // If we just pressed the key and no interactable target exists anyway, play a fail sound.
                if (player.ControlEnabled && player.Input.GetButtonDown(ActionID.Interact))
                {
                    PlayInteractAudio(false);
                }
                return;
            }
        
            // Down, up and held are checked independently, so the target can receive more than one
            // of them in the same frame.
            if (player.Input.GetButtonDown(ActionID.Interact))
            {
                Target.KeyDown();
            }
            if (player.Input.GetButtonUp(ActionID.Interact))
            {
                Target.KeyUp();
            }
            if (player.Input.GetButton(ActionID.Interact))
            {
                Target.KeyHeld(Time.deltaTime);
            }
        }

        private void FixedUpdate()
        {
            // Clearing the target while control is disabled also resets the previous target.
            if (!player.ControlEnabled)
            {
                SetTarget(null);
                return;
            }

            Transform cameraTransform = CameraController.MainBrain.transform;
            Transform firstPersonView = player.Viewer.FirstPersonPoint;
            // Uses the hit's rigidbody when there is one, so an Interactable on a parent body is
            // found. The range check uses the shorter of the ray distance and the distance from
            // the first-person point: a hit 3 m from the camera but 2.5 m from that point is
            // tested at 2.5.
            bool TrySetTarget(RaycastHit hit)
            {
                // Fetch Interactible
                Component component = hit.rigidbody != null ? hit.rigidbody : hit.transform;

                float playerDistance = Vector3.Distance(firstPersonView.position, hit.point);
                float maxSuccessDistance = Mathf.Min(hit.distance, playerDistance);
                if (component.TryGetComponent(out Interactable interactable) && interactable.IsInRange(maxSuccessDistance) && interactable.enabled)
                {
                    SetTarget(interactable);
                    return true;
                }
                return false;
            }

            Ray ray = new Ray(cameraTransform.position, cameraTransform.forward);

            // First test forward ray with maximum depth
            // 1. Scene lookup
            // 2. Interactibles lookup
            // 3. Interactable Triggers lookup
            // 4. Sphere absolute overlap for buffers

            bool physicalHitSuccess = Physics.Raycast(ray, out physicalHit, MaxDistance, raycastLayerMask, QueryTriggerInteraction.Ignore);
            if(physicalHitSuccess && TrySetTarget(physicalHit))
            {
                return;
            }
            // When the first solid hit is not an interactable, the later rays stop at its
            // distance. With a wall at 4 m, anything behind it is never chosen.
            float maxDistance = physicalHitSuccess ? physicalHit.distance : MaxDistance;

            // The buffer layer is queried with triggers included.
            if(Physics.Raycast(ray, out bufferHit, maxDistance, overlapLayerMask, QueryTriggerInteraction.Collide) && TrySetTarget(bufferHit))
            {
                return;
            }
        
            // This repeats the default-layer ray with triggers included, catching interactables
            // that exist only as trigger volumes.
            if(Physics.Raycast(ray, out triggerHit, maxDistance, raycastLayerMask, QueryTriggerInteraction.Collide) && TrySetTarget(triggerHit))
            {
                return;
            }

            // A 0.1 m sphere at the first-person point catches buffers the player is standing
            // inside. It checks IsReady instead of range.
            int overlapCount = Physics.OverlapSphereNonAlloc(firstPersonView.position, 0.1f, OverlapColliders, overlapLayerMask);
            for (int i = 0; i < overlapCount; i++)
            {
                Collider collider = OverlapColliders[i];
                Component component = collider.attachedRigidbody != null ? collider.attachedRigidbody : collider;
                if (component.TryGetComponent(out Interactable interactable) && interactable.IsReady)
                {
                    SetTarget(interactable);
                    return;
                }
            }

            // Nothing matched, so the target is cleared, and InteractionUpdated still fires.
            SetTarget(null);
        }
        #endregion

        /// <summary>
        /// InteractionUpdated fires on every call, even when nothing changed.
        /// </summary>
        private void SetTarget(Interactable interactable)
        {
            // ResetTarget runs only when the target changes, including a change to null.
            if (Target != null && Target != interactable)
            {
                Target.ResetTarget();
            }
            Target = interactable;

            InteractionUpdated();
        }

        public static void PlayInteractAudio(bool success)
        {
            Audio.AudioEvent.PlayOneShotIfDefined(success ? InteractSucceedEventRef : InteractFailedEventRef);
        }

        public static void PlayInteractAudio(string eventRef)
        {
            // A null event path is skipped rather than passed on.
            if (eventRef != null)
            {
                Audio.AudioEvent.PlayOneShotIfDefined(eventRef);
            }
        }

        public static void PlayInteractAudio(EventReference eventRef)
        {
            // An unset EventReference plays nothing.
            if (!eventRef.IsNull)
            {
                Audio.AudioEvent.PlayOneShotIfDefined(eventRef);
            }
        }
    }
}
