/*
 * Flies a Cinemachine virtual camera freely from player input: look input turns it, Jump and
 * Crouch move it along world up, move input carries it along its own forward and right axes, and
 * holding Sprint makes it speed up over time. The enabled component registers itself as the single
 * static instance. The static accessors and the teleport and rotation setters act on that
 * instance, and they return defaults or do nothing when none is set. While the game is unpaused
 * and the dev console is closed, each frame sets a generic game-context restriction, which is
 * removed only in OnDisable.
 */
using Cinemachine;
using LMirman.Utilities;
using Rewired;
using UnityEngine;
using ActionID = RewiredConsts.ActionID;

namespace ObraNex.ENA4
{
    public class PlayerFreeCam : MonoBehaviour
    {
        /// <summary>
        /// Static, so every free cam shares it; it is both the walking speed and the amount per
        /// second that Sprint adds.
        /// </summary>
        private static float baseSpeed = 10f;

        /// <summary>
        /// The most recently enabled component; the static members below read and write through it.
        /// </summary>
        private static PlayerFreeCam instance;

        private CinemachineVirtualCamera virtualCamera;
        private Player player;

        /// <summary>
        /// Pitch in degrees, kept within -89 to 89 so the camera never points straight up or down.
        /// </summary>
        private float cameraAngle;
        /// <summary>
        /// Yaw in degrees, accumulated without wrapping.
        /// </summary>
        private float cameraRotation;
        /// <summary>
        /// Starts at zero but is always assigned in Update before it is used for movement.
        /// </summary>
        private float speed;

        public static bool IsActive => instance != null;
        public static Vector3 Position => instance != null ? instance.transform.position : Vector3.zero;
        public static RotationValue Rotation => instance != null ? new RotationValue(instance.cameraRotation, instance.cameraAngle) : RotationValue.Zero;

        private void Start()
        {
            // Fetch and Reference Components
            virtualCamera = GetComponent<CinemachineVirtualCamera>();

            // Pull field of view preferences
            virtualCamera.m_Lens.FieldOfView = Preferences.Current.player.fieldOfView;

            // Fetch player
            player = ReInput.players.GetPlayer(0);
        }

        private void OnEnable() => instance = this;

        private void OnDisable()
        {
            // An older instance being disabled must not clear a newer one that has already
            // registered.
            if (instance == this) instance = null;
            GameContext.RemoveRestriction(this);
        }

        private void Update()
        {
            // Returning early leaves the restriction from earlier frames in place and keeps the
            // camera still.
            if (TimeManager.IsPaused || LMirman.VespaIO.DevConsole.ConsoleActive)
            {
                return;
            }

            // Set Restriction
            GameContext.SetRestriction(this, GameContext.RestrictContext.Generic);

            // Pull field of view preferences
            virtualCamera.m_Lens.FieldOfView = Preferences.Current.player.fieldOfView;

            // Look
            Vector2 look = player.GetPlayerLook();
            cameraRotation += look.x;
            // Subtracting look.y means positive vertical input lowers the Euler pitch, and in
            // Unity that tilts the view upward. Example: at 85 with look.y of -10 the result is
            // 95, clamped to 89.
            cameraAngle = Mathf.Clamp(cameraAngle - look.y, -89f, 89f);

            // Set rotation
            transform.rotation = Quaternion.Euler(cameraAngle, cameraRotation, 0f);

            // If Jump and Crouch are both held they cancel out to zero vertical movement.
            float height = 0f;
            if (player.GetButton(ActionID.Jump))
            {
                height += 1f;
            }
            if (player.GetButton(ActionID.Crouch))
            {
                height -= 1f;
            }
            Vector2 move = player.GetAxis2D(ActionID.MoveH, ActionID.MoveV);
            // Holding Sprint adds baseSpeed per second on top of the current speed, and it
            // drops back to baseSpeed as soon as the button is let go. After 2 s held, speed is 10
            // + 2×10 = 30.
            speed = player.GetButton(ActionID.Sprint) ? speed + Time.deltaTime * baseSpeed : baseSpeed;

            // Vertical travel uses world up, so it ignores pitch, while the two lines below follow
            // the tilted camera axes, so moving forward while looking down also descends.
            transform.position += speed * height * Time.deltaTime * Vector3.up;
            transform.position += speed * move.y * Time.deltaTime * transform.forward;
            transform.position += speed * move.x * Time.deltaTime * transform.right;
        }

        /// <summary>
        /// Applies the same pitch clamp as Update, so rotations set from outside obey the same
        /// range.
        /// </summary>
        private void SetRotation(float angle, float rotation)
        {
            cameraAngle = Mathf.Clamp(angle, -89f, 89f);
            cameraRotation = rotation;
            transform.rotation = Quaternion.Euler(cameraAngle, cameraRotation, 0f);
        }

        public static void TeleportInstanceToPosition(Vector3 value)
        {
            if (instance == null)
            {
                return;
            }

            instance.transform.position = value;
        }

        public static void SetRotationOnInstance(RotationValue rotation)
        {
            if (instance == null)
            {
                return;
            }

            instance.SetRotation(rotation.cameraAngle, rotation.playerRotation);
        }
    }
}
