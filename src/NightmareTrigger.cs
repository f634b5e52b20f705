/*
 * Watches how directly the view point faces this trigger while a collider stays inside, then plays
 * a screen effect and changes scene once the view has faced it long enough. Looking within
 * angleCutoff builds up a delay timer and then a commit timer. Turning away resets only the commit
 * timer, and turning 90 degrees or more away after the effect has started deactivates the trigger.
 */
using ObraNex.ENA4.Rendering;
using ObraNex.ENA4.UI;
using UnityEngine;

namespace ObraNex.ENA4
{
    public class NightmareTrigger : SceneChangeEmitter
    {
        [SerializeField]
        [Tooltip("Nightmare screen effect")]
        private GameObject nightmarePrefab;

        [SerializeField]
        private float delayTime = 5f;

        [SerializeField]
        private float commitTime = 1f;

        [SerializeField]
        private float angleCutoff;

        private float delayTimer;

        private float commitTimer;

        private bool hasPlayerTriggered;

        private Transform viewPoint;

        private bool wasLooking;

        private ScreenSpaceEffect effect;

        private NightmareScreenSpaceEffect nightmareEffect;

        private void Start()
        {
            viewPoint = PlayerCore.Instance != null ? PlayerCore.Instance.ViewPoint : CameraController.MainCamera.transform;
            effect = ScreenSpaceEffectManager.FindScreenSpaceEffect(nightmarePrefab);
            nightmareEffect = effect.GetComponent<NightmareScreenSpaceEffect>();
        }

        private void OnTriggerStay(Collider other)
        {
            float inFrontOfCam = Vector3.Dot((transform.position - viewPoint.position).normalized, viewPoint.forward);
            // Angle in degrees between the view direction and the direction to this object: a dot
            // of 1 gives 0 degrees, a dot of 0 gives 90.
            float inFrontAngle = Mathf.Acos(inFrontOfCam) * Mathf.Rad2Deg;

            if (inFrontAngle <= angleCutoff)
            {
                wasLooking = true;
                // delayTimer is never reset here, so the delay accumulates across separate looks.
                delayTimer += Time.deltaTime;
                if (delayTimer >= delayTime)
                {
                    hasPlayerTriggered = true;
                    nightmareEffect.TransitionTime = commitTime;
                    effect.Play();
                    commitTimer += Time.deltaTime;
                    if (commitTimer >= commitTime)
                    {
                        ChangeScene();
                    }
                }
            }
            else if (inFrontAngle >= 90 && hasPlayerTriggered)
            {
                gameObject.SetActive(false);
                effect.Pause();
            }
            else if (wasLooking)
            {
                wasLooking = false;
                commitTimer = 0f;
                effect.Pause();
            }
        }
    }
}
