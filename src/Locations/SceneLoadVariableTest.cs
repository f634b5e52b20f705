/*
 * One frame after the scene starts, invokes an event if a named dialogue variable exists and is
 * true. It also offers a way to load the Menu scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

namespace ObraNex.ENA4.Locations
{
	public class SceneLoadVariableTest : MonoBehaviour
	{
		[SerializeField] private string dialogueVariable;
		[SerializeField] private UnityEvent ifTrue;

		private IEnumerator Start()
		{
			yield return null;

			if (SaveFile.CurrentSave.TryGetStruct<bool>(DataType.Dialogue, dialogueVariable, out bool value) && value)
			{
				ifTrue.Invoke();
			}
		}
		
		public void GotoMenu()
		{
			SceneManager.LoadScene("Menu");
		}
	}
}
