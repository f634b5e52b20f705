/*
 * Snaps a rigidbody or transform onto the ground by calling the GroundPosition extension with a
 * headroom/floor range, a layer mask and a small vertical offset. MoveToGround can be called
 * directly, or it can run automatically from any Unity callbacks selected in the invokeContext
 * flags, each routed through AttemptInvokeContext. A shared cooldown limits how often grounding
 * actually happens. The component disables itself when no callback is selected, so its per-frame
 * methods stop running.
 */
using System;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
    [PublicAPI]
    public class ObjectGrounder : MonoBehaviour
    {
        /// <summary>
        /// Flags combine: Start | Update grounds once at start and then every frame, subject to the
        /// cooldown.
        /// </summary>
        [Flags]
        public enum InvokeContext
        {
            Never = 0,
            Awake = 1 << 0,
            OnEnable = 1 << 1,
            Start = 1 << 2,
            FixedUpdate = 1 << 3,
            Update = 1 << 4,
            LateUpdate = 1 << 5
        }

        [BoxGroup("Mechanics")] [SerializeField] [Tooltip("Automatically invoke MoveToGround during these unity events.")]
        private InvokeContext invokeContext = InvokeContext.Never;

        [BoxGroup("Optional - Targets")]
        [SerializeField]
        [Tooltip("The rigidbody to set position of for grounding. Will ignore transform targets if this is provided.")]
        private Rigidbody targetRigidbody;

        [BoxGroup("Optional - Targets")]
        [SerializeField]
        [Tooltip("The transform to set position of for grounding. Uses this component's transform if no target provided.")]
        [DisableIf(nameof(HasRigidbodyTarget))]
        private Transform targetTransform;

        [BoxGroup("Mechanics")]
        [SerializeField]
        [Tooltip("When the object is moved to the ground, ignore additional grounding requests until at least this much time has elapsed")]
        [Range(0, 1)]
        private float groundingCooldown = 0.2f;

        [BoxGroup("Grounding Parameters")] [SerializeField] private LayerMask groundLayerMask = 1;

        [BoxGroup("Grounding Parameters")]
        [SerializeField]
        [Tooltip("The maximum distance the object can ground itself above its current position.")]
        [Min(0.1f)]
        private float headroom = 0.5f;

        [BoxGroup("Grounding Parameters")]
        [SerializeField]
        [Tooltip("The maximum distance the object can ground itself below its current position.")]
        [Min(0.1f)]
        private float floor = 0.5f;

        [BoxGroup("Grounding Parameters")]
        [SerializeField]
        [Tooltip("A very minor offset from ground, preventing z-fighting in certain cases.")]
        [Range(-0.1f, 0.1f)]
        private float verticalOffset = 0.01f;

        /// <summary>
        /// Starting at float.MinValue makes the first cooldown check pass, since its distance from
        /// any real time is huge.
        /// </summary>
        private float lastGroundTime = float.MinValue;
        private bool HasRigidbodyTarget => targetRigidbody != null;

        private void Awake()
        {
            AttemptInvokeContext(InvokeContext.Awake);
        }

        private void OnEnable()
        {
            AttemptInvokeContext(InvokeContext.OnEnable);
        }

        private void Start()
        {
            AttemptInvokeContext(InvokeContext.Start);

            // Disabling only stops later callbacks; Awake, OnEnable and Start have already run by
            // this point.
            if (invokeContext == InvokeContext.Never)
            {
                enabled = false;
            }
        }

        private void FixedUpdate()
        {
            AttemptInvokeContext(InvokeContext.FixedUpdate);
        }

        private void Update()
        {
            AttemptInvokeContext(InvokeContext.Update);
        }

        private void LateUpdate()
        {
            AttemptInvokeContext(InvokeContext.LateUpdate);
        }

        private void AttemptInvokeContext(InvokeContext context)
        {
            if (invokeContext.HasFlag(context))
            {
                MoveToGround();
            }
        }

        public void SetInvokeContext(InvokeContext context)
        {
            invokeContext = context;
            // Re-enabling here runs OnEnable, which grounds at once if the new context includes
            // OnEnable.
            enabled = invokeContext != InvokeContext.Never;
        }

        public void MoveToGround()
        {
            // Inside FixedUpdate the fixed clock is used, so the time matches the physics step.
            float now = Time.inFixedTimeStep ? Time.fixedTime : Time.time;

            // With a cooldown of 0.2 and a grounding at 1.0, a call at 1.15 is ignored and a call
            // at 1.2 proceeds. The cooldown is shared across all callbacks and direct calls.
            if (Mathf.Abs(lastGroundTime - now) < groundingCooldown) return;
            lastGroundTime = now;

            // Packs headroom as x and floor as y for GroundPosition.
            Vector2 height = new Vector2(headroom, floor);
            if (HasRigidbodyTarget)
            {
                // MovePosition is used for a rigidbody target, and any transform target is then
                // ignored.
                targetRigidbody.MovePosition(targetRigidbody.position.GroundPosition(height, groundLayerMask, verticalOffset));
            }
            else
            {
                // Falls back to this component's own transform.
                Transform target = targetTransform != null ? targetTransform : transform;
                target.position = target.position.GroundPosition(height, groundLayerMask, verticalOffset);
            }
        }

        private Component GetTarget()
        {
            if (HasRigidbodyTarget) return targetRigidbody;
            if (targetTransform != null) return targetTransform;

            return transform;
        }
    }
}
