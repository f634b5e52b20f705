/*
 * Represents one generated room with four gates, each made of a door, a collider object and hint
 * visuals. The director drives it through SetGameplayState, which opens the entrance, the exits or
 * nothing. Through the gate value methods, the director gives the goal gate a fast eye and a
 * bouncing curtain and marks the other gates as wrong. Entry and end-of-event calls on the room
 * are forwarded to the PurgeEventDirector found at Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

namespace ObraNex.ENA4.Locations
{
    public class PurgeEventRoom : MonoBehaviour
    {
        [Serializable]
        public class Gates
        {
            private bool initialized;
            private Dictionary<PurgeDirection, Gate> lookup = new Dictionary<PurgeDirection, Gate>();

            [SerializeField] private Gate forwardGate;
            [SerializeField] private Gate leftGate;
            [SerializeField] private Gate rightGate;
            [SerializeField] private Gate entranceGate;

            /// <summary>
            /// The lookup is built from the serialized gate fields on first read, so it is ready
            /// even when the director calls in right after instantiating the room, before Start.
            /// </summary>
            public Dictionary<PurgeDirection, Gate> Lookup
            {
                get
                {
                    Initialize();
                    return lookup;
                }
            }

            private void Initialize()
            {
                if (initialized) return;
                lookup = new Dictionary<PurgeDirection, Gate>
                {
                    { PurgeDirection.Forward, forwardGate },
                    { PurgeDirection.Left, leftGate },
                    { PurgeDirection.Right, rightGate },
                    { PurgeDirection.Entrance, entranceGate }
                };
                initialized = true;
            }
        }
        [Serializable]
        public class Gate
        {
            [SerializeField] [Required] private GameObject collider;
            [SerializeField] [Required] private GameObject fish;
            [SerializeField] [Required] private PurgeEventDoor door;
            [SerializeField] [Required] private Animator eyeAnimator;
            [SerializeField] [Required] private Animator curtainAnimator;
            [SerializeField] [Required] private GameObject fogOfWar;
            
            public GameObject Collider => collider;
            public GameObject Fish => fish;
            public PurgeEventDoor Door => door;
            public Animator EyeAnimator => eyeAnimator;
            public Animator CurtainAnimator => curtainAnimator;
            public GameObject FogofWar => fogOfWar;
        }
        public enum State
        {
            EntranceOpen,
            Locked,
            ExitOpen
        }

        [SerializeField] private Gates gates;
        [SerializeField][Range(0f, 16f)] private float correctGateEyeSpeed = 4f;
        [SerializeField][Range(0f, 16f)] private float wrongGateEyeSpeed = 1f;
        
        private static readonly int Open = Animator.StringToHash("open");
        private static readonly int Speed = Animator.StringToHash("Speed");
        /// <summary>
        /// The director is found by type at Start, so the forwarding methods below need one to
        /// exist in the scene by then.
        /// </summary>
        private PurgeEventDirector director;

        private void Start()
        {
            director = FindAnyObjectByType<PurgeEventDirector>();
        }

        public void SetGameplayState(State state)
        {
            // EntranceOpen opens only the entrance and ExitOpen only the three exits; Locked
            // matches neither, so every gate closes.
            SetGateOpen(PurgeDirection.Entrance, state == State.EntranceOpen);
            SetGateOpen(PurgeDirection.Left, state == State.ExitOpen);
            SetGateOpen(PurgeDirection.Right, state == State.ExitOpen);
            SetGateOpen(PurgeDirection.Forward, state == State.ExitOpen);
        }

        public void SetCorrectGateValues(PurgeDirection direction, bool isFinal = false)
        {
            // Directions missing from the lookup, such as Null, are ignored.
            if (!gates.Lookup.TryGetValue(direction, out var gateValues))
                return;
            gateValues.EyeAnimator.SetFloat(Speed, correctGateEyeSpeed);
            gateValues.CurtainAnimator.SetBool("Bounce", true);

            // ClearHints runs after the eye speed and bounce are set, so on the final gate those
            // are reset and the fish and the removed fog of war mark it instead.
            if (isFinal)
            {
                ClearHints();
                gateValues.Fish.SetActive(true);
                gateValues.FogofWar.SetActive(false);
            }
        }

        public void SetWrongGateValues(PurgeDirection direction)
        {
            if (!gates.Lookup.TryGetValue(direction, out var gateValues))
                return;
            gateValues.EyeAnimator.SetFloat(Speed, wrongGateEyeSpeed);
            gateValues.CurtainAnimator.SetLayerWeight(1, 0f);
        }

        public void EndFishReached()
        {
            ClearHints();
            director.EndFishReached();
        }

        public void Finish()
        {
            director.Finish();
        }

        public void ClearHints()
        {
            // Every gate goes back to the calm eye speed with a still curtain, so none stands out.
            foreach (Gate gate in gates.Lookup.Values)
            {
                gate.EyeAnimator.SetFloat(Speed, wrongGateEyeSpeed);
                gate.CurtainAnimator.SetBool("Bounce", false);
                gate.CurtainAnimator.SetLayerWeight(1, 0f);
            }
        }

        private void SetGateOpen(PurgeDirection direction, bool isOpen)
        {
            if (!gates.Lookup.TryGetValue(direction, out var gateValues))
                return;
            // A closed gate enables its collider object and an open one disables it; a missing
            // collider skips this step, but the door still moves.
            if (gateValues.Collider)
            {
                gateValues.Collider.SetActive(!isOpen);
            }
            gateValues.Door.SetOpen(isOpen);
        }

        /// <summary>
        /// Reports this room to the director, which grades the entry and may build the next rooms.
        /// </summary>
        public void EnterRoom() => director.RoomEntered(this);
    }
}
