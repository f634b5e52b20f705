/*
 * Teleports a suffocating player to the reset transform, or to this object's position when none is
 * set, and draws that spot in the editor.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
    public class SuffocationResetPosition : SuffocationAction
    {
        [SerializeField] private Transform resetLocation;

        private Vector3 Position => resetLocation != null ? resetLocation.position : transform.position;

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            var position = Position;
            // The box is raised by half its 1.5 height, so it stands on the point.
            Gizmos.DrawWireCube(position + new Vector3(0, 0.75f, 0), new Vector3(0.75f, 1.5f, 0.75f));
            Gizmos.DrawIcon(position, "sv_icon_dot14_pix16_gizmo", false);
        }

        public override void OnPlayerSuffocate(PlayerCore player)
        {
            player.Mover.Teleport(Position);
        }
    }
}
