/*
 * Watches the player's height each frame while the player can be controlled. If the mover stays
 * above or below a vertical band for 2.5 seconds in a row, the player is sent back to their last
 * safe position, with a fallback transform passed along. Coming back inside the band, or losing
 * control, resets the timer.
 */
using ObraNex.ENA4.UI;
using LMirman.VespaIO;
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    /// A simple class that checks if the player is within the bounds of the room.
    /// If the player has been outside of the bounds of the room for too long, reset.
    /// </summary>
    [RequireComponent(typeof(PlayerMover))]
    public class PlayerEmergencyReset : MonoBehaviour
    {
        private const float ResetAfterSeconds = 2.5f;
        
        [Tooltip("Where to reset the player to if they don't have a safe position")]
        [SerializeField] private Transform fallbackTransform;
        
        [Tooltip("If the player is less than x or greater than y for some amount of time, reset them.")]
        [SerializeField] private Vector2 sceneVerticalBounds = new Vector2(-256, 256);

        private PlayerMover playerMover;

        private float timeInDanger = 0f;

        /// <summary>
        /// The comparisons are strict, so a height exactly on a bound counts as inside. While
        /// control is disabled this is always false, which also clears the timer.
        /// </summary>
        private bool IsInDanger => GameContext.CanControlPlayer && (playerMover.Position.y < sceneVerticalBounds.x || playerMover.Position.y > sceneVerticalBounds.y);

        private void Start()
        {
            playerMover = GetComponent<PlayerMover>();
        }

        private void Update()
        {
            if (!IsInDanger)
            {
                timeInDanger = 0f;
                return;
            }

            timeInDanger += Time.deltaTime;
            // For example, at 60 frames per second about 150 frames in a row out of bounds trigger
            // a reset. The timer is zeroed first, so another reset needs a further full 2.5
            // seconds.
            if (timeInDanger >= ResetAfterSeconds)
            {
                timeInDanger = 0f;
                playerMover.ResetToLastSafePosition(fallbackTransform);
                Debug.LogError($"Emergency resetting player position due to out of bounds position");
            }
        }

        private void OnValidate()
        {
            // Swapping the bounds keeps x as the lower one, which the danger check relies on; an
            // entry of (100, -50) becomes (-50, 100).
            if (sceneVerticalBounds.x > sceneVerticalBounds.y)
            {
                (sceneVerticalBounds.x, sceneVerticalBounds.y) = (sceneVerticalBounds.y, sceneVerticalBounds.x);
            }
        }

        private void OnDrawGizmosSelected()
        {
            // Both slabs are centred on the world origin in x and z and are 1000 units wide.
            Gizmos.DrawCube(new Vector3(0f, sceneVerticalBounds.x, 0f), new Vector3(1000, 1, 1000));
            Gizmos.DrawCube(new Vector3(0f, sceneVerticalBounds.y, 0f), new Vector3(1000, 1, 1000));
        }
    }
}
