/*
 * Shows the player's sustain meter as a fill bar, visible only while sustain is in use and below
 * full.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI.HUD
{
	public class HUDSwimSustain : MonoBehaviour
	{
		[SerializeField] private Image fillImage;
        
		private CanvasGroup canvasGroup;

		private void Start()
		{
			canvasGroup = GetComponent<CanvasGroup>();
		}

		private void Update()
		{
			if (PlayerCore.Instance == null || !PlayerCore.Instance.Status.UseSustain)
			{
				SetVisible(false);
				return;
			}

			fillImage.fillAmount = PlayerCore.Instance.Status.SustainPercentage;
			// A full meter hides the bar, so it shows only while the fill reads below 1.
			SetVisible(fillImage.fillAmount < 1f);
		}

		private void SetVisible(bool value)
		{
			canvasGroup.alpha = value ? 1 : 0;
		}
	}
}
