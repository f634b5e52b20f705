/*
 * Registers magnet points for MagnetEquipment to search, keeping a static list of every enabled
 * instance. MagnetPosition scales the local latch offset by the lossy scale before rotating it.
 * For example, an offset of (0,1,0) on an unrotated object scaled by 2 lands 2 units above its
 * position.
 */
using System.Collections.Generic;
using ObraNex.ENA4.Rendering;
using UnityEngine;

namespace ObraNex.ENA4
{
    public class MagnetTarget : MonoBehaviour
    {
        public static readonly List<MagnetTarget> Targets = new List<MagnetTarget>();

        [Header("Mechanics")]
        [SerializeField] Vector3 latchPointOffset;
        public Vector3 MagnetPosition
        {
            // Take rotation into account when calculating magnet position.
            get => transform.position + (transform.rotation * Vector3.Scale(latchPointOffset, transform.lossyScale));
        }

        private void OnEnable()
        {
            Targets.Add(this);
        }

        private void OnDisable()
        {
            Targets.Remove(this);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.DrawIcon(MagnetPosition, "MagnetGizmo.bmp", false);
        }

        public void SetTargetedState(bool target)
        {

        }
    }
}
