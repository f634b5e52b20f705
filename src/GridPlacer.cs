/*
 * Component that only stores a serialized prefab, column and row counts, and a 2D extent; it has
 * no behaviour of its own.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
	public class GridPlacer : MonoBehaviour
	{
		[SerializeField] 
		private GameObject _prefab;
		[SerializeField] 
		private int _columns;
		[SerializeField] 
		private int _rows;
		[SerializeField]
		private Vector2 _extents;
	}
}
