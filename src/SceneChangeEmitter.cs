/*
 * Lets an inspector-wired event trigger a scene change, which is skipped while no player instance
 * exists.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
	[AddComponentMenu("ENA/ Emitters/Scene Change Emitter")]
	public class SceneChangeEmitter : MonoBehaviour
	{
		[SerializeField] private SceneChanger sceneChanger;
		
		public void ChangeScene()
		{
			if (PlayerCore.Instance == null)
			{
				// Don't load scenes without a player
				return;
			}

			sceneChanger.GoToDestination();
		}
	}
}
