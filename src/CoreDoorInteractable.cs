using System.Collections;
using ObraNex.ENA4.Rendering;
using ObraNex.ENA4.UI;
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    /// The door that is present in the 'Core' area; it scales with the player's distance
    /// and, when triggered, calls <see cref="SceneChanger.GoToDestination"/>.
    /// </summary>
    public class CoreDoorInteractable : Interactable
    {
        [SerializeField] private SceneChanger sceneChanger;
        [SerializeField] private AnimationCurve scalingCurve;
        [SerializeField] private float maxScale = 100f;

        protected override void Start()
        {
            base.Start();
            StartCoroutine(UpdateScale());
        }

        private IEnumerator UpdateScale()
        {
            // The loop reads PlayerCore.Instance every frame, so it holds off until the player
            // exists.
            yield return new WaitUntil(() => PlayerCore.Instance != null); // Wait for player instance to be created
            while (gameObject.activeInHierarchy)
            {
                PlayerMover mover = PlayerCore.Instance.Mover;

                // Distance is measured only along z, starts 5 units in and spans 50 units, so a
                // gap of 30 gives a curve input of 0.5.
                float normalized = 1 - scalingCurve.Evaluate((Mathf.Abs(mover.Position.z - transform.position.z) - 5f) / 50f);
                // A normalized value of 0 gives maxScale and 1 gives unit scale, so the result
                // depends on how the curve maps distance.
                Vector3 targetScale = Vector3.Lerp(Vector3.one * maxScale, Vector3.one * 1.0f, Mathf.Clamp(normalized, 0f, 1f));

                // Eases toward the target scale at a rate of 8 each frame, so the scale never
                // jumps.
                transform.localScale = MathExtensions.ExponentialDecay(transform.localScale, targetScale, 8, Time.deltaTime);

                yield return null;
            }
        }

        protected override void OnTrigger()
        {
            // Locks the player in the cutscene context before the scene change begins.
            GameContext.SetRestriction(this, GameContext.RestrictContext.Cutscene);
            sceneChanger.GoToDestination();
        }
    }
}
