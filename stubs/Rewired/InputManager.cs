// Stand-in for Rewired's InputManager component (Rewired): the component of the "Input Manager" prefab; waking it makes ReInput ready.
using UnityEngine;

namespace Rewired
{
	public class InputManager : MonoBehaviour
	{
		private static InputManager live;

		private void Awake()
		{
			if (live != null)
			{
				Destroy(gameObject);
				return;
			}
			live = this;
			DontDestroyOnLoad(gameObject);
			ReInput.Initialize();
		}

		private void Update()
		{
			InputMapper.TickAll();
		}

		private void OnDestroy()
		{
			if (live == this)
			{
				live = null;
				ReInput.ShutDown();
			}
		}
	}
}
