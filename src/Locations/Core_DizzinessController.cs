/*
 * Measures the player's distance to a river path every frame. That distance drives a river music
 * parameter and raises enter and exit events for a dizzy zone near the river, below maxY. A
 * coroutine ramps a shared timer toward lerpTime or back to zero. The timer scales both the
 * player's dizziness and an overlay material's amount.
 */
using System.Collections;
using ObraNex.ENA4.Audio.Components;
using PathCreation;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObraNex.ENA4.Locations
{
	public class Core_DizzinessController : MonoBehaviour
	{
		private static readonly int DizzyAmountID = Shader.PropertyToID("_DizzyAmount");

		[SerializeField] private PathCreator riverPath;
		[SerializeField] private MusicControllerTargeter musicControllerTargeter;

        [SerializeField] private float dizzyRange = 20f;
		[SerializeField] private float riverMusicRange = 10f;
		[SerializeField] private float maxY = 0.3f;
        [SerializeField] private float dizzyAmplitude = 5f;
        [SerializeField] private float lerpTime = 2f;
		[SerializeField] private UnityEvent dizzyEnter;
		[SerializeField] private UnityEvent dizzyExit;

		[SerializeField] private Image dizzyImage;
		private Material imageMaterial;

        private PlayerViewer playerViewer;
        private bool withinDistance;
        private bool invoked;
		private float t;

		private void Start()
		{
			playerViewer = PlayerCore.Instance.Viewer;

            // The overlay uses its own material copy, so setting _DizzyAmount does not touch the
            // shared asset.
            imageMaterial = new Material(dizzyImage.material);
            dizzyImage.material = imageMaterial;

            StartCoroutine(UpdateDizzy());
		}

		private void Update()
		{
			Vector3 playerPos = playerViewer.transform.position;

			float distance = Vector3.Distance(riverPath.path.GetClosestPointOnPath(playerPos), playerPos);
			withinDistance = distance <= dizzyRange;

			// The zone needs both closeness and a height below maxY. Climbing above maxY counts as
			// leaving, even right beside the river.
			withinDistance = withinDistance && playerPos.y < maxY;

			// With the defaults, distance 10 gives (10+5-10)/20 = 0.25, so the parameter is 0.75.
			// The parameter stays at 1 within distance 5 and reaches 0 at distance 25.
			float distanceT = (distance + 5f - riverMusicRange) / dizzyRange;

			musicControllerTargeter.Target.EventEmitter.SetParameter("River Boatman", Mathf.Clamp01(1f - distanceT));

			// invoked holds the last known state, so each event fires once per crossing instead of
			// every frame.
			if (withinDistance && !invoked)
			{
				invoked = true;
				dizzyEnter.Invoke();
			}
			else if (!withinDistance && invoked)
			{
				invoked = false;
				dizzyExit.Invoke();
			}
		}

		private IEnumerator UpdateDizzy()
		{
			while (gameObject.activeSelf)
			{
                // t moves by at most deltaTime per frame, so dizziness takes lerpTime seconds to
                // build fully and the same time to fade.
                t = Mathf.MoveTowards(t, withinDistance ? lerpTime : 0f, Time.deltaTime);
                playerViewer.DizzyStrength = Mathf.Clamp01(t / lerpTime) * dizzyAmplitude;
                imageMaterial.SetFloat(DizzyAmountID, t / lerpTime);
				
                yield return new WaitForEndOfFrame();
            }
		}
    }
}
