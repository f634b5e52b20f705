/*
 * A key that sinks along a curve while held and locks down once it is triggered, either by holding
 * or by the player landing on it from above. Update lowers the key by held progress until pressed
 * is set, and OnKeyUp snaps it back if it is not yet pressed. Upward-impulse collisions trigger
 * the key once, fire OnStomped and count stomps.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4
{
    /// <summary>
    /// A button/key that can be pressed by the player to perform two actions; move the mesh, and dispatch an event.
    /// </summary>
    public class KeyboardAbyssKeyInteractable : Interactable
    {
        [SerializeField] private AnimationCurve curve;
        [SerializeField] private float pressDistance;
        [SerializeField] private Transform key;

        [SerializeField] private UnityEvent OnStomped;
        [SerializeField] private ParticleSystem secretParticles;
        private bool pressed;

        private bool pressing;

        private int pressCount;

        protected override void Update()
        {
            base.Update();

            if (!pressing || pressed)
                return;

            // GetHeldProgress gives 0 to 1; the curve's output scales pressDistance downward, e.g.
            // output 1 with pressDistance 0.5 puts the key at y = -0.5.
            key.localPosition = Vector3.up * (curve.Evaluate(GetHeldProgress()) * -pressDistance);
        }

        protected override void OnKeyDown()
        {
            base.OnKeyDown();
            pressing = true;
        }

        protected override void OnKeyUp()
        {
            base.OnKeyUp();
            pressing = false;

            if (!pressed)
                key.localPosition = Vector3.zero;
        }

        protected override void OnTrigger()
        {
            pressed = true;
            SetInteractEnabled(false);
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (!collision.gameObject.CompareTag("Player"))
                return;

            // A dot product above 0.8 means the impulse points within about 37 degrees of straight
            // up.
            if (Vector3.Dot(collision.impulse.normalized, Vector3.up) > .8f)
            {
                if (!pressed)
                {
                    TriggerBehavior();
                    OnStomped.Invoke();

                    key.localPosition = Vector3.up * -pressDistance;
                    pressed = true;
                }

                // Counts every upward hit, including hits after the key is already down.
                pressCount++;
            }

            // Uses equality, so once an eleventh upward hit is counted this no longer plays.
            if (pressCount == 10 && secretParticles != null)
            {
                secretParticles.Play();
            }
        }
    }
}
