/*
 * Keeps a baby figure floating at a set distance from the player's view position and plays random
 * face animations on it. Its direction is derived from the origin transform. Activate shows it at
 * inactiveDistance and lets it drift in to activeDistance, or to nearDistance while SetNear(true)
 * holds. Deactivate sends it back out, and Update hides it once it is within 0.1 of
 * inactiveDistance. DismissPermanently sets a save flag that makes later Activate calls deactivate
 * instead.
 */
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    [PublicAPI]
    public class AscensionBabyController : MonoBehaviour
    {
        [Header("Save State")]
        [SerializeField]
        private string saveKey;
        [Header("Mechanics")]
        [SerializeField, Required]
        private GameObject baby;
        [SerializeField, Required]
        private Animator animator;
        [SerializeField, Required]
        private Transform origin;

        [SerializeField]
        private float nearDistance = 18f;
        [SerializeField]
        private float activeDistance = 30f;
        [SerializeField]
        private float inactiveDistance = 50f;
        [SerializeField]
        private float distanceMoveSpeed = 5f;
        [SerializeField]
        private float decayStrength = 1f;

        /// <summary>
        /// Blink and Mouth each appear five times in these 13 entries. Each is therefore picked
        /// with a chance of 5/13, against 1/13 for FaceClose, Cry and MouthOpen.
        /// </summary>
        private readonly int[] animationTriggers = new[]
        {
            AnimTriggerFaceClose,
            AnimTriggerCry,
            AnimTriggerMouthOpen,
            AnimTriggerBlink, AnimTriggerMouth,
            AnimTriggerBlink, AnimTriggerMouth,
            AnimTriggerBlink, AnimTriggerMouth,
            AnimTriggerBlink, AnimTriggerMouth,
            AnimTriggerBlink, AnimTriggerMouth
        };

        private float nextRandomAnimationTimer;
        private float distance;
        
        private bool isNear;
        private bool isActive;

        private PlayerCore playerCore;

        private static readonly int AnimTriggerFaceClose = Animator.StringToHash("FaceClose");
        private static readonly int AnimTriggerBlink = Animator.StringToHash("Blink");
        private static readonly int AnimTriggerCry = Animator.StringToHash("Cry");
        private static readonly int AnimTriggerMouthOpen = Animator.StringToHash("MouthOpen");
        private static readonly int AnimTriggerMouth = Animator.StringToHash("Mouth");

        private void Start()
        {
            baby.SetActive(false);
            playerCore = PlayerCore.Instance;
        }

        /// <summary>
        /// Sets this instance to active.
        /// </summary>
        public void Activate()
        {
            if (SaveFile.CurrentSave.GetValue<bool>(DataType.Generic, saveKey, false))
            {
                Deactivate();
                return;
            }

            isActive = true;

            // Distance is reset only when the baby is hidden, so a call made during a retreat
            // reverses it from where it is instead of jumping back out.
            if (!baby.activeSelf)
            {
                distance = inactiveDistance;
                baby.SetActive(true);
            }
        }

        public void SetNear(bool value)
        {
            isNear = value;
        }

        /// <summary>
        /// Sets this instance to inactive.
        /// </summary>
        public void Deactivate()
        {
            isActive = false;
        }

        public void DismissPermanently()
        {
            SaveFile.CurrentSave.SetStruct(DataType.Generic, saveKey, true, true);
            Deactivate();
        }

        private void Update()
        {
            if (!baby.activeSelf)
                return;

            // Distance moves linearly at distanceMoveSpeed per second. For example, going from 50
            // to 30 at 5 per second takes 4 s, and from 30 to 18 takes another 2.4 s. The position
            // then eases toward the result by exponential decay.
            distance = Mathf.MoveTowards(distance, GetDistanceGoal(), distanceMoveSpeed * Time.deltaTime);

            var pos = playerCore.Mover.ViewPosition;
            var dir = MathExtensions.GetVectorDifference(pos, origin.position).normalized;
            var targetPosition = pos + dir * distance;
            baby.transform.position = MathExtensions.ExponentialDecay(baby.transform.position, targetPosition,
                decayStrength, Time.deltaTime);

            // Only an inactive baby is hidden here. After that, the early return at the top of
            // Update also freezes the animation timer.
            if (!isActive && Mathf.Abs(distance - inactiveDistance) < 0.1f)
            {
                baby.SetActive(false);
            }
            
            nextRandomAnimationTimer -= Time.deltaTime;
            if (nextRandomAnimationTimer <= 0)
            {
                // The next trigger fires 1 to 4 seconds later. The value picked is a trigger hash
                // from the array, not an index.
                nextRandomAnimationTimer = Random.Range(1f, 4f);
                int animIndex = animationTriggers[Random.Range(0, animationTriggers.Length)];
                animator.SetTrigger(animIndex);
            }
        }

        private float GetDistanceGoal()
        {
            if (isActive)
            {
                return isNear ? nearDistance : activeDistance;
            }
            
            return inactiveDistance;
        }
    }

}
