/*
 * Describes an object tied to an equipment key, with a range and a distance query.
 */
using UnityEngine;

namespace ObraNex.ENA4 {
	public interface IEquipmentTarget {
		string RelatedEquipmentKey { get; }
		float RelevantRange { get; }

		float GetDistanceToTarget(Vector3 sourcePosition);
	}
}
