/*
 * A small state machine for a screen effect. It starts as Null until Initialize, then moves
 * between Inactive, Active and Paused. Each transition raises the matching UnityEvent so sibling
 * components can react. The manager calls Initialize once right after spawning. After that, Play,
 * Pause and Stop ignore requests that would not change the state, while Restart always fires.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4.UI
{
    [AddComponentMenu("ENA/ UI/Screen Space Effect")]
    public sealed class ScreenSpaceEffect : MonoBehaviour
    {
        [SerializeField]
        private State initialState = State.Active;

        [SerializeField]
        private UnityEvent onInitialize;

        [SerializeField]
        private UnityEvent onPlay;

        [SerializeField]
        private UnityEvent onPause;

        [SerializeField]
        private UnityEvent onResume;

        [SerializeField]
        private UnityEvent onStop;

        /// <summary>
        /// Null marks an effect that has not been initialized yet.
        /// </summary>
        public State CurrentState { get; private set; } = State.Null;

        public UnityEvent OnInitialize => onInitialize;
        public UnityEvent OnPlay => onPlay;
        public UnityEvent OnPause => onPause;
        public UnityEvent OnResume => onResume;
        public UnityEvent OnStop => onStop;

        public enum State
        {
            Null = -1,
            
            Inactive = 0,
            
            Active = 1,
            
            Paused = 2,
        }

        public void Initialize()
        {
            // Only logs and then carries on, so a second call runs the initial events again.
            if (CurrentState != State.Null)
                Debug.LogError("Do not call Initialize() if the screen space effect is already running.");
            
            switch (initialState)
            {
                case State.Inactive:
                    onInitialize.Invoke();
                    CurrentState = State.Inactive;
                    break;
                case State.Active:
                    onInitialize.Invoke();
                    CurrentState = State.Active;
                    onPlay.Invoke();
                    break;
                // A Paused start passes through Active first, so listeners see onPlay followed by
                // onPause.
                case State.Paused:
                    onInitialize.Invoke();
                    CurrentState = State.Active;
                    onPlay.Invoke();
                    CurrentState = State.Paused;
                    onPause.Invoke();
                    break;
                case State.Null:
                    throw new Exception("The initial state cannot be null");
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Inactive plays with onPlay and Paused resumes with onResume instead. Active and Null are
        /// left unchanged.
        /// </summary>
        public void Play()
        {
            switch (CurrentState)
            {
                case State.Inactive:
                    CurrentState = State.Active;
                    onPlay.Invoke();
                    break;
                case State.Paused:
                    CurrentState = State.Active;
                    onResume.Invoke();
                    break;
            }
        }

        /// <summary>
        /// Unlike Play, this fires onPlay from any state, including Active, which makes listeners
        /// such as FadeScreenEffect start their entrance over.
        /// </summary>
        public void Restart()
        {
            CurrentState = State.Active;
            onPlay.Invoke();
        }

        public void Pause()
        {
            if (CurrentState == State.Active)
            {
                CurrentState = State.Paused;
                onPause.Invoke();
            }
        }

        /// <summary>
        /// A Null effect also passes this check and goes straight to Inactive with onStop.
        /// </summary>
        public void Stop()
        {
            if (CurrentState != State.Inactive)
            {
                CurrentState = State.Inactive;
                onStop.Invoke();
            }
        }
    }
}
