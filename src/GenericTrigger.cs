/*
 * Turns player trigger contacts into inspector events. OnTriggerEnter, Stay and Exit keep only
 * colliders for which TryGetPlayer succeeds and route them through OnPlayerEnter, OnPlayerStay and
 * OnPlayerExit, which share isPlayerWithin, hasFiredEnter, the linger timer and the linger lock.
 * Lifecycle events fire from Awake, Start and OnEnable, and Start removes the component when no
 * physics-side listener is set up.
 */
using JetBrains.Annotations;
using LMirman.Utilities;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4
{
    [PublicAPI, AddComponentMenu("ENA/ Triggers/Generic Trigger")]
    public class GenericTrigger : MonoBehaviour
    {
        /// <summary>
        /// Controls OnLinger: RepeatWhileWithin never locks, OncePerEntry locks until the next
        /// exit, and OncePerSession locks for this component's lifetime.
        /// </summary>
        [PublicAPI]
        private enum LingerBehavior
        {
            RepeatWhileWithin,
            OncePerEntry,
            OncePerSession
        }
        
        [BoxGroup("Behavior"), SerializeField, Tooltip("When enabled: Only fire the OnEnter event once."), Label("Fire OnEnter Once")]
        private bool fireOnce;

        [BoxGroup("Behavior")]
        [SerializeField, Tooltip("When enabled: calls OnExit when this is disabled if the player was within the trigger before disable. Useful for guaranteeing the OnEnter state is reversed.")]
        private bool callExitOnDisableWhenWithin = true;
        
        [BoxGroup("Behavior"), SerializeField, Tooltip("When enabled: disable this GameObject after OnExit event"), Label("Disable After OnExit")]
        private bool disableOnExit;

        [SerializeField, Foldout("Unity Events")]
        private UnityEvent OnAwake;
        [SerializeField, Foldout("Unity Events")]
        private UnityEvent OnStart;
        [SerializeField, Foldout("Unity Events")]
        private UnityEvent onEnable;
        [SerializeField, Foldout("Physics Events")]
        private UnityEvent OnEnter;
        [SerializeField, Foldout("Physics Events")]
        private UnityEvent OnStay;
        [SerializeField, Foldout("Physics Events")]
        private UnityEvent OnExit;
        [SerializeField, Tooltip("The rules which dictate how frequently OnLinger may run."), Foldout("Linger Event")]
        private LingerBehavior lingerBehavior;

        [SerializeField, Tooltip("Trigger the OnLinger event this often while the player is within the trigger."), Min(0.02f), Foldout("Linger Event")]
        private float lingerInterval = 1;
        [SerializeField, Foldout("Linger Event")]
        private UnityEvent OnLinger;

        private bool isPlayerWithin;
        private bool hasFiredEnter;
        private float lingerTimer;
        private bool isLingerLocked;

        private void Awake()
        {
            OnAwake.Invoke();
        }

        private void Start()
        {
            OnStart.Invoke();
            // Counts only listeners saved in the inspector, not ones added with AddListener at
            // runtime; OnAwake and OnStart have already run by now, and Destroy(this) removes only
            // this component.
            if (!GetHasPhysicsEvent())
            {
                Destroy(this);
            }
        }

        private void OnEnable()
        {
            onEnable.Invoke();
        }

        private void OnDisable()
        {
            if (callExitOnDisableWhenWithin && isPlayerWithin)
                OnPlayerExit();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.TryGetPlayer(out var _))
            {
                OnPlayerEnter();
            }
        }
        
        private void OnTriggerStay(Collider other)
        {
            if (other.TryGetPlayer(out var _))
            {
                OnPlayerStay();
            }
        }
        
        private void OnTriggerExit(Collider other)
        {
            if (other.TryGetPlayer(out var _))
            {
                OnPlayerExit();
            }
        }

        private void OnPlayerEnter()
        {
            // With fireOnce, later entries return here without setting isPlayerWithin, but leaving
            // still runs OnPlayerExit and fires OnExit.
            if (hasFiredEnter && fireOnce)
                return;
            isPlayerWithin = true;
            OnEnter.Invoke();
            hasFiredEnter = true;
        }
        
        private void OnPlayerStay()
        {
            OnStay.Invoke();
            // OnTriggerStay runs on the physics step, where Time.deltaTime gives the fixed
            // timestep; with lingerInterval 1 and a 0.02 step, OnLinger fires about every 50
            // stays.
            lingerTimer += Time.deltaTime;
            if (lingerTimer >= lingerInterval && !isLingerLocked)
            {
                // Subtracting rather than zeroing keeps the overshoot, so a timer of 1.01 leaves
                // 0.01 toward the next interval. While locked, the timer keeps growing.
                lingerTimer -= lingerInterval;
                OnLinger.Invoke();
                if (lingerBehavior == LingerBehavior.OncePerEntry || lingerBehavior == LingerBehavior.OncePerSession)
                    isLingerLocked = true;
            }
        }

        private void OnPlayerExit()
        {
            // Clearing isPlayerWithin before SetActive(false) stops the resulting OnDisable from
            // calling OnPlayerExit a second time.
            isPlayerWithin = false;
            OnExit.Invoke();
            if (disableOnExit)
                gameObject.SetActive(false);
            
            // This still runs after the GameObject is deactivated, so the next entry starts linger
            // timing from zero.
            lingerTimer = 0f;
            
            //Reset Linger lock if it isn't "OncePerSession"
            if (lingerBehavior == LingerBehavior.RepeatWhileWithin || lingerBehavior == LingerBehavior.OncePerEntry)
                isLingerLocked = false;
        }
        
        /// <summary>
        /// These invoke the events directly and leave the player flags, fireOnce and linger state
        /// untouched.
        /// </summary>
        public void TriggerEnter() => OnEnter.Invoke();
        public void TriggerStay() => OnStay.Invoke();
        public void TriggerExit() => OnExit.Invoke();

        private bool GetHasPhysicsEvent()
        {
            // Sums saved listeners on onEnable, OnEnter, OnStay, OnExit and OnLinger; any one of
            // them makes the result true.
            int sum = 0;
            sum += onEnable.GetPersistentEventCount();
            sum += OnEnter.GetPersistentEventCount();
            sum += OnStay.GetPersistentEventCount();
            sum += OnExit.GetPersistentEventCount();
            sum += OnLinger.GetPersistentEventCount();
            return sum > 0;
        }
    }
}
