/*
 * Moves a UI crosshair over its canvas with mouse and controller look input through Rewired player
 * 0. Awake centres the crosshair, and Update moves it and keeps it inside the canvas. Other code
 * reads its pixel or normalised position and sets flags to centre it or slow it over a target.
 */
using UnityEngine;
using Rewired;

namespace ObraNex.ENA4
{
    public class MinigameCrosshair : MonoBehaviour
    {
        [SerializeField]
        private RectTransform crosshairRect;
        public static MinigameCrosshair CreateCrosshair()
        {
            return Instantiate(Resources.Load<GameObject>("Minigame Crosshair")).GetComponent<MinigameCrosshair>();
        }

        public bool IsCentered { get; set; }
        public bool IsOverTarget { get; set; }

        /// <summary>
        /// anchoredPosition is in canvas units from the bottom-left, so multiplying by the scale
        /// factor gives screen pixels.
        /// </summary>
        public Vector2 ScreenPoint => crosshairRect.anchoredPosition * canvas.scaleFactor;
        /// <summary>
        /// Each axis is scaled to -1 to 1. On a 1920x1080 canvas, a position of (1440, 540) gives
        /// (0.5, 0).
        /// </summary>
        public Vector2 DistanceFromCenter => (crosshairRect.anchoredPosition - (canvasRect.rect.size / 2)) / (canvasRect.rect.size / 2);

        private Player player;
        private Canvas canvas;
        private RectTransform canvasRect;

        private void Awake()
        {
            canvas = GetComponentInParent<Canvas>();
            canvasRect = canvas.GetComponent<RectTransform>();
            crosshairRect.anchoredPosition = canvasRect.rect.size / 2;
        }

        private void Start()
        {
            player = ReInput.players.GetPlayer(0);
        }

        private void Update()
        {
            var input = player.GetAxis2D("LookHMouse", "LookVMouse");
            var controllerInput = Vector2.ClampMagnitude(player.GetAxis2D("LookH", "LookV"), 1);

            Vector2 canvasSize = canvasRect.rect.size;
            if (IsCentered)
            {
                crosshairRect.anchoredPosition = canvasSize / 2;
                return;
            }

            Vector2 position = crosshairRect.anchoredPosition;
            // Mouse axes are added unscaled by deltaTime, one step per frame.
            position += input;
            // Stick input is clamped to length 1 and moves at up to 750 units per second, or 125
            // while IsOverTarget is set.
            position += controllerInput * Time.deltaTime * (IsOverTarget ? 125 : 750);

            position.x = Mathf.Clamp(position.x, 0, canvasSize.x);
            position.y = Mathf.Clamp(position.y, 0, canvasSize.y);

            crosshairRect.anchoredPosition = position;
        }
    }
}
