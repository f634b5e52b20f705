/*
 * Moves this object along a curve from startTransform to endTransform while the player is inside,
 * as reported through OnPlayerEnter and OnPlayerExit. Progress builds in real time and rewinds
 * much faster when the player leaves; reaching the end once stores a save flag, after which the
 * object stays at the end position on every later load.
 */
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    public class CloudCarriageController : MonoBehaviour
    {
        [BoxGroup("Values")]
        [SerializeField]
        private string saveKey = "USBright_CloudCarriage_Arrived";
        
        [BoxGroup("Values")]
        [SerializeField]
        private AnimationCurve animationCurve = AnimationCurve.Linear(0, 0, 1, 1);
        
        [BoxGroup("Values")]
        [SerializeField]
        private float timeToDescend = 120;
        
        [BoxGroup("Values")]
        [SerializeField]
        private float returnScaleFactor = 20;

        [BoxGroup("Components")]
        [SerializeField]
        [Required]
        private Transform startTransform;

        [BoxGroup("Components")]
        [SerializeField]
        [Required]
        private Transform endTransform;
        
        private bool isPlayerWithin;
        private bool hasCompleted;
        private float timeElapsed;

        private float TimeTarget
        {
            get
            {
                if(!isPlayerWithin)
                {
                    return 0;
                }

                return timeToDescend;
            }
        }

        private float AnimationT
        {
            get
            {
                if(!hasCompleted)
                {
                    // Before completion t is elapsed over total time, clamped to 0–1; afterwards
                    // it is fixed at 1, so rewinding time no longer moves the object.
                    return Mathf.Clamp01(timeElapsed / timeToDescend);
                }

                return 1;
            }
        }
        
        private void Start()
        {
            hasCompleted = SaveFile.CurrentSave.GetValue(DataType.Generic, saveKey, false);
        }

        private void Update()
        {
            // Time counts toward timeToDescend while the player is inside and back to 0 at
            // returnScaleFactor times speed otherwise; with the defaults 120 and 20, leaving after
            // 60 s rewinds in 3 s.
            timeElapsed = Mathf.MoveTowards(timeElapsed, TimeTarget, isPlayerWithin ? Time.deltaTime : Time.deltaTime * returnScaleFactor);
            transform.position = Vector3.Lerp(startTransform.position, endTransform.position, animationCurve.Evaluate(AnimationT * MathExtensions.CalculateCurveDuration(animationCurve)));

            // Completion fires once elapsed time is within 0.1 s of the full descent, and only
            // once, since hasCompleted then stays true.
            if(!hasCompleted && timeElapsed >= timeToDescend - 0.1f)
            {
                CompleteCarriage();
            }
        }

        public void OnPlayerEnter()
        {
            isPlayerWithin = true;
        }

        public void OnPlayerExit()
        {
            isPlayerWithin = false;
        }

        private void CompleteCarriage()
        {
            hasCompleted = true;
            SaveFile.CurrentSave.SetStruct(DataType.Generic, saveKey, true);
        }
    }
}
