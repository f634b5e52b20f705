// Stand-in for the object pool (LMirman.Utilities.ObjectPool): returned objects are reused by the next Instantiate.
using System.Collections.Generic;
using UnityEngine;

namespace LMirman.Utilities.ObjectPool
{
	public static class ObjectPool
	{
		private static readonly Dictionary<GameObject, Stack<Poolable>> Pools = new Dictionary<GameObject, Stack<Poolable>>();

		/// <summary>
		/// Takes a returned copy of the prefab (or makes one) and places it. With Space.Self the
		/// position and rotation are local to the copy's parent.
		/// </summary>
		public static (GameObject GameObject, Poolable Poolable) Instantiate(GameObject prefab, Vector3 position, Quaternion rotation, Space space = Space.World)
		{
			Poolable poolable = null;
			if (Pools.TryGetValue(prefab, out Stack<Poolable> stack))
			{
				while (stack.Count > 0 && poolable == null)
				{
					poolable = stack.Pop();
				}
			}

			if (poolable == null)
			{
				GameObject created = Object.Instantiate(prefab);
				poolable = created.GetComponent<Poolable>();
				if (poolable == null)
				{
					poolable = created.AddComponent<Poolable>();
				}
				poolable.Prefab = prefab;
			}

			Transform transform = poolable.transform;
			if (space == Space.World)
			{
				transform.position = position;
				transform.rotation = rotation;
			}
			else
			{
				transform.localPosition = position;
				transform.localRotation = rotation;
			}

			poolable.InPool = false;
			poolable.gameObject.SetActive(true);
			return (poolable.gameObject, poolable);
		}

		internal static void Return(Poolable poolable)
		{
			if (poolable.InPool)
			{
				return;
			}

			poolable.InPool = true;
			poolable.gameObject.SetActive(false);
			if (poolable.Prefab == null)
			{
				Object.Destroy(poolable.gameObject);
				return;
			}
			if (!Pools.TryGetValue(poolable.Prefab, out Stack<Poolable> stack))
			{
				stack = new Stack<Poolable>();
				Pools.Add(poolable.Prefab, stack);
			}
			stack.Push(poolable);
		}
	}

	public class Poolable : MonoBehaviour
	{
		public GameObject Prefab { get; internal set; }
		public bool InPool { get; internal set; }

		/// <summary>Deactivates the object and keeps it for the next Instantiate of its prefab.</summary>
		public void ReturnToPool() => ObjectPool.Return(this);
	}

	public class PoolableReturnAfterDelay : Poolable
	{
		[SerializeField]
		private float delay = 5f;

		private float timer;

		private void OnEnable()
		{
			timer = 0f;
		}

		private void Update()
		{
			timer += Time.deltaTime;
			if (timer >= delay)
			{
				ReturnToPool();
			}
		}
	}
}
