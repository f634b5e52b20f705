using System;
using System.Collections;
using JetBrains.Annotations;
using NaughtyAttributes;
using ObraNex.ENA4.UI;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4
{
    /// <summary>
    ///     This component is a base type that implements a method for handling player changes
    ///     to the position, this includes addition load handling.
    /// </summary>
    /// <remarks>
    ///     This class also depends on the <see cref="PlayerCore"/> singleton type, which
    ///     has a destroy-on-load nature.
    /// </remarks>
    [AddComponentMenu("ENA/ Relocator/Standard Relocator")]
    public class PlayerRelocator : MonoBehaviour
    {
        public enum RelocateType
        {
            Destination,
            LastSafePosition,
            DestinationRelativeForward,
        }

        [Serializable]
        public class VisualProperties
        {
            [Header("Relocate Effect")]
            public GameObject relocateEffect;
            
            [Header("Relocate Effect - Fade Properties"), Tooltip("The properties to send to the Fade Screen effect if it is defined as the relocate effect")]
            public FadeScreenEffect.FadeProperties fadeProperties;
            
            [Header("Mechanics"), Range(0f, 10f), Tooltip("How long to wait until actually executing the relocation, giving time until relocated.")]
            public float relocateDelay = 1.0f;
            [Tooltip("When true the player will maintain their velocity when being relocated. When false their velocity is reset to zero.")]
            public bool maintainVelocity = true;
            [Tooltip("Should the player be able to control themself during the relocate delay?")]
            public bool lockPlayer = true;
            [Range(0f, 10f)]
            public float destroyEffectAfterEnd = 1.0f;
        }

        [Header("Default Relocation Values")]
        [SerializeField] protected RelocateType relocateType;
        [SerializeField, Required, ValidateInput(nameof(HasValidExit), "Destination has a bad rotation, the player will not have the correct rotation on relocate.")]
        protected Transform relocateDestination;
        [SerializeField, ShowIf(nameof(UseRelativeEntrance)), Tooltip("Use the forward direction of the transform to determine relative relocate. If null uses the transform this component is on.")]
        protected Transform relativeEntrance;
        
        [Header("Visual Properties")]
        [SerializeField]
        protected VisualProperties visualProperties = new VisualProperties();
        
        [Header("Unity Events")]
        [SerializeField, Tooltip("Invoked the moment the relocate begins, before waiting for the relocate delay.")]
        public UnityEvent onStartRelocate;
        [SerializeField, Tooltip("Invoked when the relocate actually occurs, after waiting for the relocate delay.")]
        public UnityEvent onRelocate;

        protected bool isRelocating;
        private bool UseRelativeEntrance => relocateType == RelocateType.DestinationRelativeForward;

        #region Public Properties

        /// <summary>
        ///     Is the player currently mid-relocate? If true, when the player is relocated will be delayed.
        /// </summary>
        public bool IsRelocating => isRelocating;

        /// <summary>
        ///     Executes when the player is told to relocate, before the delay.
        /// </summary>
        public UnityEvent OnStartRelocate => onStartRelocate;

        /// <summary>
        ///     Executes after the delay and when the player is actually relocated.
        /// </summary>
        public UnityEvent OnRelocate => onRelocate;

        /// <summary>
        /// When no relative entrance is set, this component's own transform serves as the entrance.
        /// </summary>
        private Transform Entrance => relativeEntrance == null ? transform : relativeEntrance;

        #endregion

        /// <summary>
        ///     Relocates the player to the default destination transform.
        /// </summary>
        public void RelocatePlayer()
        {
            // The parameterless overloads do nothing when there is no PlayerCore instance.
            if (PlayerCore.Instance != null) RelocatePlayer(PlayerCore.Instance, relocateDestination);
        }

        /// <summary>
        ///     Immediately begin a relocate sequence to relocate the player.
        /// </summary>
        public void RelocatePlayer(PlayerCore target)
        {
            RelocatePlayer(target, relocateDestination);
        }

        /// <summary>
        ///     Relocates the player to the given transform.
        /// </summary>
        /// <param name="destination"></param>
        public void RelocatePlayer(Transform destination)
        {
            if (PlayerCore.Instance != null) RelocatePlayer(PlayerCore.Instance, destination);
        }

        /// <summary>
        ///     Relocates the player to the given transform.
        /// </summary>
        /// <param name="player">The player to relocate</param>
        /// <param name="destination">The target position</param>
        public void RelocatePlayer(PlayerCore player, Transform destination)
        {
            // While a relocation is running, further requests are dropped, not queued.
            if (!isRelocating) StartCoroutine(Relocator(player, destination));
        }

        /// <summary>
        ///     Relocates the player to the given destination.
        /// </summary>
        /// <param name="destination">Transform of new position and rotation of the player.</param>
        private IEnumerator Relocator(PlayerCore player, Transform destination)
        {
            // isRelocating is set before the first yield so that calls arriving during the delay
            // are rejected.
            isRelocating = true;

            ScreenSpaceEffect screenSpaceEffect = null;
            GameObject effect = null;
            
            // A screen-space effect is reused from the manager and only played, never
            // instantiated. Any other prefab is spawned at the world origin.
            if (ScreenSpaceEffectManager.IsScreenSpaceEffect(visualProperties.relocateEffect))
            {
                screenSpaceEffect = ScreenSpaceEffectManager.FindScreenSpaceEffect(visualProperties.relocateEffect);
                screenSpaceEffect.Play();

                // Fade properties apply only when the screen effect carries a FadeScreenEffect.
                if (screenSpaceEffect.TryGetComponent<FadeScreenEffect>(out var fadeEffect))
                {
                    fadeEffect.SetProperties(visualProperties.fadeProperties);
                }
            }
            else if (visualProperties.relocateEffect != null)
            {
                effect = Instantiate(visualProperties.relocateEffect, Vector3.zero, Quaternion.identity);
            }

            try
            {
                // A failing listener is logged so that it cannot abort the coroutine and leave
                // isRelocating stuck at true.
                onStartRelocate.Invoke();
            }
            catch (Exception e)
            {
                // Run as much subscribed methods safely as possible using try/catch.
                Debug.LogException(e);
            }

            // With no delay, no restriction is set and the relocation happens in the same frame.
            if (visualProperties.relocateDelay > 0)
            {
                // The restriction is keyed by this component, so RemoveRestriction releases only
                // what this relocator added.
                GameContext.SetRestriction(this, visualProperties.lockPlayer
                    ? GameContext.RestrictContext.KeepControls
                    : GameContext.RestrictContext.None);
                yield return new WaitForSeconds(visualProperties.relocateDelay);
                GameContext.RemoveRestriction(this);
            }
            
            // The entrance is read after the delay, so a transform that moved during the wait is
            // used at its new pose.
            var exitTransform = Entrance;
            ImmediateRelocate(player, exitTransform, destination, relocateType);
            if (!visualProperties.maintainVelocity) player.Mover.ResetVelocity();

            try
            {
                onRelocate.Invoke();
            }
            catch (Exception e)
            {
                // Run as much subscribed methods safely as possible using try/catch.
                Debug.LogException(e);
            }

            // A screen-space effect is stopped right away. A spawned effect lingers for
            // destroyEffectAfterEnd seconds before it is destroyed.
            if (screenSpaceEffect != null)
            {
                screenSpaceEffect.Stop();
            }
            else if (effect != null)
            {
                Destroy(effect, visualProperties.destroyEffectAfterEnd);
            }

            isRelocating = false;
        }

        #region Static Methods

        /// <summary>
        ///     Immediately relocates the player to a new location and rotation relative to the player's current transform.
        /// </summary>
        /// <param name="player">The player to relocate</param>
        /// <param name="entrance">This is where the player is entering the destination from</param>
        /// <param name="destination">The target position</param>
        /// <param name="relocateType">How the player should be relocated. <seealso cref="RelocateType"/></param>
        [PublicAPI]
        public static void ImmediateRelocate(PlayerCore player, Transform entrance, Transform destination, RelocateType relocateType)
        {
            switch (relocateType)
            {
                case RelocateType.LastSafePosition:
                    player.Mover.ResetToLastSafePosition(destination);
                    break;
                
                case RelocateType.Destination:
                    player.Mover.Teleport(destination);
                    player.Viewer.ImmediatelySetRotation(destination);
                    break;
                
                case RelocateType.DestinationRelativeForward:
                {
                    player.Mover.Teleport(destination);
                
                    // This is the player's yaw offset from the entrance forward. Adding it to the
                    // destination yaw keeps the player's facing relative to the portal. For
                    // example, if the player faces 30 degrees with an entrance at 0 and the
                    // destination is at 90, the new yaw is 120.
                    var previousRotationValue = player.Viewer.PlayerRotation - RotationValue.GetPlayerRotationFromForward(entrance.forward);
                    var newRotationValue = RotationValue.GetRotationValueFromForward(destination.forward);
                    
                    // The camera pitch is kept as it was; only the yaw changes.
                    player.Viewer.ImmediatelySetRotation(player.Viewer.CameraAngle, newRotationValue.playerRotation + previousRotationValue);
                    break;
                }
                
                default:
                    Debug.LogError($"Unable to handle relocate type {relocateType}");
                    break;
            }

            // An active lantern is returned immediately so that it is not left behind at the old
            // position.
            if (LanternInteractable.Current != null) LanternInteractable.Current.ReturnImmediate();
        }
        
        #endregion
        
        #region Gizmos & Validation

        private void OnDrawGizmos()
        {
            if (relocateDestination)
            {
                Gizmos.DrawIcon(relocateDestination.position, "PlayerRelocator");

                DrawRotationForward(relocateDestination);
            }
            
            if (UseRelativeEntrance) DrawRotationForward(Entrance);
        }

        private void OnDrawGizmosSelected()
        {
            if (relocateDestination)
            {
                Gizmos.color = Color.yellow;
                Gizmos.DrawLine(transform.position, relocateDestination.position);                
            }
        }

        void DrawRotationForward(Transform transformToDraw)
        {
            var origin = transformToDraw.position;
            var rotationValue = RotationValue.GetRotationValueFromForward(transformToDraw.forward);
            var calculatedForward =
                Quaternion.Euler(rotationValue.cameraAngle, rotationValue.playerRotation, 0) * Vector3.forward;
            
            // Green means converting the forward vector to pitch and yaw and back reproduces it.
            // Red means roll or an unrepresentable angle would make the player's rotation wrong.
            Gizmos.color = Vector3.Distance(calculatedForward.normalized, transformToDraw.forward) < .01f ? Color.green : Color.red;
            Gizmos.DrawLine(origin, origin + calculatedForward * 1f);
        }
        
        private bool HasValidExit(Transform exitTransform)
        {
            // An unassigned destination passes this check; the Required attribute reports that
            // case separately.
            if (!exitTransform) return true;
            var exitLookRotation = RotationValue.GetRotationValueFromForward(exitTransform.forward);
            var exitAngleCheck = Quaternion.Euler(exitLookRotation.cameraAngle, exitLookRotation.playerRotation, 0) *
                                 Vector3.forward;
            return Vector3.Angle(exitAngleCheck, exitTransform.forward) < .01f;
        }

        #endregion
    }
}
