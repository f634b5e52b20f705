// Stand-in for the overlays (LMirman.Utilities.UI): keyed interfaces under a manager, one open at a time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LMirman.Utilities.UI
{
	/// <summary>
	/// An interface the OverlayManager above it can open. Open and Close set IsOpen; opening one
	/// closes the manager's previously open interface. Open shows an inactive interface object
	/// (its Awake runs then); a closed one stays active but is hidden and takes no input.
	/// </summary>
	public class OverlayInterface : MonoBehaviour
	{
		[SerializeField]
		private string key;

		/// <summary>The serialized key, else the object's name.</summary>
		public string Key => string.IsNullOrEmpty(key) ? name : key;
		public bool IsOpen { get; private set; }

		/// <summary>Whether the cursor and input guides show while this is open.</summary>
		public virtual bool RevealInput => true;

		/// <summary>Whether the game's controls are taken away while this is open.</summary>
		public virtual bool LockInput => true;

		protected OverlayManager Manager { get; private set; }

		protected virtual void Awake()
		{
			Manager = GetComponentInParent<OverlayManager>();
		}

		public virtual void Open()
		{
			if (!gameObject.activeSelf)
			{
				gameObject.SetActive(true);
			}
			if (Manager == null)
			{
				Manager = GetComponentInParent<OverlayManager>();
			}
			IsOpen = true;
			ShowIfOpen();
			if (Manager != null)
			{
				Manager.NotifyOpened(this);
			}
		}

		public virtual void Close()
		{
			IsOpen = false;
			ShowIfOpen();
			if (Manager != null)
			{
				Manager.NotifyClosed(this);
			}
		}

		/// <summary>The object's Canvas shows, and its CanvasGroup takes input, only while open.</summary>
		internal void ShowIfOpen()
		{
			if (TryGetComponent(out Canvas canvas))
			{
				canvas.enabled = IsOpen;
			}
			if (TryGetComponent(out CanvasGroup group))
			{
				group.interactable = IsOpen;
				group.blocksRaycasts = IsOpen;
			}
		}

		/// <summary>Asked to close (for example by a cancel press); true when it closed.</summary>
		public virtual bool RequestClose()
		{
			Close();
			return true;
		}
	}

	public class OverlayManager : MonoBehaviour
	{
		private readonly Dictionary<string, OverlayInterface> interfaces = new Dictionary<string, OverlayInterface>(StringComparer.OrdinalIgnoreCase);
		private OverlayInterface active;

		/// <summary>The open interface, or null.</summary>
		public OverlayInterface ActiveInterface => active != null && active.IsOpen ? active : null;

		private void Awake()
		{
			FindInterfaces();
			foreach (OverlayInterface overlay in interfaces.Values)
			{
				overlay.ShowIfOpen();
			}
		}

		private void FindInterfaces()
		{
			interfaces.Clear();
			foreach (OverlayInterface overlay in GetComponentsInChildren<OverlayInterface>(true))
			{
				if (!interfaces.ContainsKey(overlay.Key))
				{
					interfaces.Add(overlay.Key, overlay);
				}
			}
		}

		/// <summary>
		/// The interface with that key among the children. With checkBlocked, an interface whose
		/// component is disabled counts as missing (an inactive object is opened by Open).
		/// </summary>
		public OverlayInterface GetInterface(string key, bool checkBlocked = true)
		{
			if (!interfaces.TryGetValue(key, out OverlayInterface overlay) || overlay == null)
			{
				FindInterfaces();
				interfaces.TryGetValue(key, out overlay);
			}

			if (overlay == null || (checkBlocked && !overlay.enabled))
			{
				return null;
			}
			return overlay;
		}

		public void SetActiveInterface(string key)
		{
			OverlayInterface overlay = GetInterface(key, false);
			if (overlay == null)
			{
				Debug.LogWarning($"No overlay interface with key \"{key}\"");
				return;
			}
			SetActiveInterface(overlay);
		}

		/// <summary>Opens the interface (closing the open one); null closes the open one.</summary>
		public void SetActiveInterface(OverlayInterface overlay)
		{
			if (overlay == null)
			{
				if (ActiveInterface != null)
				{
					ActiveInterface.Close();
				}
				return;
			}

			OverlayInterface previous = ActiveInterface;
			if (previous == overlay)
			{
				return;
			}
			active = overlay;
			if (previous != null)
			{
				previous.Close();
			}
			overlay.Open();
		}

		internal void NotifyOpened(OverlayInterface overlay)
		{
			OverlayInterface previous = ActiveInterface;
			active = overlay;
			if (previous != null && previous != overlay)
			{
				previous.Close();
			}
		}

		internal void NotifyClosed(OverlayInterface overlay)
		{
			if (active == overlay)
			{
				active = null;
			}
		}
	}
}
