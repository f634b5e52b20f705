using JetBrains.Annotations;
using ObraNex.ENA4.UI;
using NaughtyAttributes;
using Rewired;
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    /// This class is the entry-point and core of the player. It is responsible for setting up all components, caching components, and initializing values.
    /// </summary>
    public class PlayerCore : MonoBehaviour
    {
        /// <summary>
        /// The instance of this class. There should always only ever be one instance of <see cref="PlayerCore"/> in a scene.
        /// </summary>
        [CanBeNull]
        public static PlayerCore Instance { get; private set; }

        [SerializeField, Required]
        private Transform viewPoint;
        [SerializeField, Required]
        private Transform horizontalPoint;

        [SerializeField, Required]
        private PlayerRegionObserver headRegionObserver;

        [SerializeField, Required]
        private PlayerConfig config;
        private PlayerConfig configOverride;
        public PlayerRegionObserver HeadRegionObserver => headRegionObserver;

        public PlayerViewer Viewer { get; private set; }
        public PlayerMover Mover { get; private set; }
        public PlayerInteractor Interactor { get; private set; }
        public PlayerEquipment Equipment { get; private set; }
        public PlayerTransformation Transformation { get; private set; }
        public PlayerStatus Status { get; private set; }
        public PlayerAudio Audio { get; private set; }

        public Rigidbody Rigidbody { get; private set; }
        public Player Input { get; private set; }
        public PlayerRegionObserver BodyRegionObserver { get; private set; }
        public PlayerRandomBlink Blink { get; private set; }

        public SceneEntrance Entrance { get; set; }

        public Transform TrueHorizontalPoint { get; private set; }
        
        /// <summary>
        /// The direction that the player is viewing.
        /// </summary>
        public Transform ViewPoint => viewPoint;
        /// <summary>
        /// The direction that the player is moving their body towards.
        /// This vector, for most purposes, is very similar to <see cref="ViewPoint"/> in both rotation and position (position will always be the same).
        /// </summary>
        public Transform HorizontalPoint => horizontalPoint;

        /// <summary>
        /// Returns the player config.
        /// If there is a config override, that is returned instead.
        /// </summary>
        public PlayerConfig Config => configOverride == null ? config : configOverride;

        /// <summary>
        /// Returns true if the player can control the game (<see cref="GameContext.CanControlPlayer"/>) and is not moving during a quicktime event.
        /// </summary>
        public bool MovementAllowed => GameContext.CanControlPlayer && !Status.InQuickTimeEvent;
        /// <summary>
        /// Returns true if <see cref="MovementAllowed"/> is true and the player is not inside any menu overlay.
        /// Will not return true if <see cref="GameContext.CanControlPlayer"/> is false.
        /// </summary>
        public bool ControlEnabled => MovementAllowed && !GameOverlays.OverlayActive;

        private void Awake()
        {
            // The last instance to run Awake wins. Nothing in this class clears it when the object
            // is destroyed.
            Instance = this;

            // Always binds to Rewired player 0.
            Input = ReInput.players.GetPlayer(0);
            // These components are looked up on this same GameObject. A missing one leaves its
            // property null.
            Rigidbody = GetComponent<Rigidbody>();
            Mover = GetComponent<PlayerMover>();
            Viewer = GetComponent<PlayerViewer>();
            Interactor = GetComponent<PlayerInteractor>();
            Equipment = GetComponent<PlayerEquipment>();
            Transformation = GetComponent<PlayerTransformation>();
            Status = GetComponent<PlayerStatus>();
            Audio = GetComponent<PlayerAudio>();
            BodyRegionObserver = GetComponent<PlayerRegionObserver>();
            Blink = GetComponent<PlayerRandomBlink>();

            // Resolved in Awake so that Start, which runs after every Awake, can use it. The
            // public setter lets other code replace it before then.
            Entrance = SceneEntrance.FindEntranceWithFlag(SceneChanger.ActiveEntranceFlag);

            // Built at runtime as a child at zero local offset and rotation, so it moves with the
            // player.
            TrueHorizontalPoint = new GameObject("True Horizontal").transform;
            TrueHorizontalPoint.SetParent(transform);
            TrueHorizontalPoint.localPosition = Vector3.zero;
            TrueHorizontalPoint.localRotation = Quaternion.identity;
        }

        private void Start()
        {
            // Without a matching entrance, the player keeps the position it was placed at in the
            // scene.
            if (Entrance != null)
            {
                // Teleport first so the initial velocity and view rotation apply at the entrance.
                // The event fires last, so listeners see the player already in place.
                Mover.Teleport(Entrance.transform);
                Mover.SetImmediateVelocity(Entrance.InitialVelocity);
                Viewer.ImmediatelySetRotation(Entrance.transform);
                Entrance.OnEntranceUsed.Invoke();
            }
        }

        /// <summary>
        /// Overrides the player's config.
        /// This will clear any other previous config override in place of the new one.
        /// </summary>
        public void SetConfigOverride(PlayerConfig playerConfig)
        {
            // Passing null has the same effect as ClearConfigOverride.
            configOverride = playerConfig;
        }

        /// <summary>
        /// Clears any player config override.
        /// </summary>
        public void ClearConfigOverride()
        {
            configOverride = null;
        }
    }
}
