// Stand-in for the tab and panel groups (LMirman.Utilities.UI): one keyed item of a group shown at a time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LMirman.Utilities.UI
{
	public class UIGroupItem : MonoBehaviour
	{
		[SerializeField]
		private string key;

		/// <summary>The serialized key, else the object's name.</summary>
		public string Key => string.IsNullOrEmpty(key) ? name : key;

		public virtual void SetActive(bool value)
		{
			gameObject.SetActive(value);
		}
	}

	/// <summary>
	/// Items are the serialized initial items, else the items found in the children. The item at
	/// initialIndex is made active in Awake and the others inactive.
	/// </summary>
	public abstract class UIGroup<T> : MonoBehaviour where T : UIGroupItem
	{
		[SerializeField]
		private List<T> initialItems = new List<T>();
		[SerializeField]
		private int initialIndex;

		protected List<T> items = new List<T>();
		protected int currentIndex = -1;

		public event Action<T> ItemChanged = _ => { };
		public event Action<int> ItemIndexChanged = _ => { };

		public int CurrentIndex => currentIndex;
		public T CurrentItem => currentIndex >= 0 && currentIndex < items.Count ? items[currentIndex] : null;

		protected virtual void Awake()
		{
			ReloadInitialItems();
			if (items.Count > 0)
			{
				SetActiveItem(Mathf.Clamp(initialIndex, 0, items.Count - 1));
			}
		}

		public void ReloadInitialItems()
		{
			items.Clear();
			foreach (T item in initialItems)
			{
				if (item != null)
				{
					items.Add(item);
				}
			}
			if (items.Count == 0)
			{
				items.AddRange(GetComponentsInChildren<T>(true));
			}
		}

		public int GetIndexAtKey(string key)
		{
			return items.FindIndex(item => item != null && string.Equals(item.Key, key, StringComparison.OrdinalIgnoreCase));
		}

		public void SetActiveItem(string key)
		{
			int index = GetIndexAtKey(key);
			if (index < 0)
			{
				Debug.LogWarning($"{name} has no item with key \"{key}\"");
				return;
			}
			SetActiveItem(index);
		}

		public void SetActiveItem(int index)
		{
			if (index < 0 || index >= items.Count)
			{
				return;
			}

			currentIndex = index;
			for (int i = 0; i < items.Count; i++)
			{
				if (i != index && items[i] != null)
				{
					items[i].SetActive(false);
				}
			}
			items[index].SetActive(true);
			OnItemChanged(items[index]);
		}

		protected virtual void OnItemChanged(T item)
		{
			ItemChanged(item);
			ItemIndexChanged(currentIndex);
		}
	}

	public class Tab : UIGroupItem
	{
	}

	/// <summary>Tabs step forward and back with wrap-around.</summary>
	public class TabGroup : UIGroup<Tab>
	{
		public bool TryGetNextTab(out Tab tab) => TryGetRelative(1, out tab);

		public bool TryGetPreviousTab(out Tab tab) => TryGetRelative(-1, out tab);

		public void SetNextTab()
		{
			if (TryGetNextTab(out Tab tab))
			{
				SetActiveItem(items.IndexOf(tab));
			}
		}

		public void SetPreviousTab()
		{
			if (TryGetPreviousTab(out Tab tab))
			{
				SetActiveItem(items.IndexOf(tab));
			}
		}

		private bool TryGetRelative(int step, out Tab tab)
		{
			tab = null;
			if (items.Count < 2)
			{
				return false;
			}

			int start = Mathf.Max(currentIndex, 0);
			tab = items[((start + step) % items.Count + items.Count) % items.Count];
			return tab != null;
		}
	}

	/// <summary>A panel that names a parent panel can be returned out of.</summary>
	public class Panel : UIGroupItem
	{
		[SerializeField]
		private Panel parentPanel;

		public Panel ParentPanel => parentPanel;
	}

	public class PanelGroup : UIGroup<Panel>
	{
		public bool HasParentPanel => CurrentItem != null && CurrentItem.ParentPanel != null;

		/// <summary>Goes to the current panel's parent panel, if it has one.</summary>
		public void Return()
		{
			if (HasParentPanel)
			{
				SetActiveItem(items.IndexOf(CurrentItem.ParentPanel));
			}
		}
	}
}
