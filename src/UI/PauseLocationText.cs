/*
 * Once on Start, looks up the active scene's name in the info asset and writes its location text,
 * after a fixed underlined preface, into this object's TMP text; the text is cleared when no entry
 * matches.
 */
using LMirman.Utilities.UI;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace ObraNex.ENA4.UI
{
[DisallowMultipleComponent, RequireComponent(typeof(TMP_Text))]
	public class PauseLocationText : MonoBehaviour
	{
		[SerializeField, Required]
		private PauseLocationInfoAsset infoAsset = null;

		private string prefaceText = "<u>WIP Location Information:</u>\n";
		
		private TMP_Text textMesh;
		
		private void Awake()
		{
			textMesh = GetComponent<TMP_Text>();
		}

		private void Start()
		{
			// Read only once, so the text reflects the scene that was active when this component
			// started.
			var activeScene = SceneManager.GetActiveScene();
			string activeSceneName = activeScene.name;
			PauseLocationInfoAsset.Information information = infoAsset.GetInformationForScene(activeSceneName);
			textMesh.SetText(information != null ? prefaceText + information.LocationText : string.Empty);
		}
	}
}
