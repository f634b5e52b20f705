/*
 * Makes an object's colliders and shader appear or disappear with the lantern light. Awake wraps
 * each child collider in a ColliderInstance that keeps its bounds readable while disabled. It also
 * decides whether the target is inverted, meaning solid until lit. Every frame, Update eases a 0
 * to 1 strength toward whether the light is on, passes it to the renderer's property block and to
 * LanternProperties, and enables or disables each collider based on its distance from the light
 * and on whether the player overlaps it. The class also registers as an equipment target and
 * reports its distance from the nearest cached bounds.
 */
using JetBrains.Annotations;
using System.Linq;
using ObraNex.ENA4.Rendering;
using UnityEngine;

namespace ObraNex.ENA4
{
    public class LanternTarget : MonoBehaviour, IEquipmentTarget
    {
        [PublicAPI]
        private enum TargetType
        {
            SoloTarget,
            ParentTarget
        }

        /// <summary>
        /// Shader property ID, looked up once and shared by all instances.
        /// </summary>
        private readonly static int LanternActiveStrength = Shader.PropertyToID("Lantern_ActiveStrength");


        [Tooltip("Solo Targets are for targets with a mesh renderer. Parent Targets are for empty objects that only have a collider or govern children with colliders.")]
        [SerializeField]
        private TargetType targetType;

        [Tooltip("When true, this script will no longer modify the enabled state of colliders in this game object and children.")]
        [SerializeField]
        private bool affectCollider = true;

        [Tooltip("When true will wait to enable a revealed collider until the player is not occupying the area of the collider, preventing the player from getting shoved.")]
        [SerializeField]
        private bool preventRevealConflict = true;

        /// <summary>
        /// When true, lit colliders are turned off rather than on.
        /// </summary>
        private bool invertCollision;

        private float strength;

        private float strengthVelocity;

        private MaterialPropertyBlock propertyBlock;

        private Renderer renderer;

        private ColliderInstance[] colliders;

        private int playerLayerMask;

        private void Awake()
        {
            playerLayerMask = LayerMask.GetMask("Player");

            // Without the include-inactive flag, only colliders on active objects are wrapped.
            Collider[] childColliders = GetComponentsInChildren<Collider>();
            colliders = new ColliderInstance[childColliders.Length];
            for (int i = 0; i < childColliders.Length; i++)
            {
                colliders[i] = new ColliderInstance(childColliders[i]);
            }

            if (targetType == TargetType.SoloTarget)
            {
                propertyBlock = new MaterialPropertyBlock();

                var defaultShader = Shader.Find("Shader Graphs/Lantern_Visual");
                renderer = GetComponent<Renderer>();

                if (renderer != null)
                {
                    // Reading renderer.material gives this renderer its own material instance.
                    var instanceMaterial = renderer.material;
                    // A solo target that uses the default lantern shader without the _REVEAL_ON
                    // keyword is treated as inverted.
                    invertCollision = !instanceMaterial.IsKeywordEnabled("_REVEAL_ON") && instanceMaterial.shader == defaultShader;
                }
            }

            // The LanternHide layer makes any target inverted, whether solo or parent.
            invertCollision = invertCollision || gameObject.layer == LayerMask.NameToLayer("LanternHide");
        }

        private void OnEnable()
        {
            EquipmentTargets.AddTarget(this);
        }

        private void OnDisable()
        {
            EquipmentTargets.RemoveTarget(this);
        }

        private void Update()
        {
            // Eases over roughly 0.1 seconds, so the 0.5 threshold below flips shortly after the
            // light toggles.
            strength = strength.SmoothDamp(LanternProperties.LightActive ? 1 : 0, ref strengthVelocity, .1f);
            if (targetType == TargetType.SoloTarget && renderer != null)
            {
                renderer.GetPropertyBlock(propertyBlock);
                propertyBlock.SetFloat(LanternActiveStrength, strength);
                renderer.SetPropertyBlock(propertyBlock);
            }

            LanternProperties.strength = strength;
            // The collider loop only runs while affectCollider is true.
            for (var i = 0; i < colliders.Length && affectCollider; i++)
            {
                // Uses the main camera position when there is no player.
                Vector3 playerPosition = PlayerCore.Instance != null ? 
                    PlayerCore.Instance.Mover.Position : 
                    CameraController.MainCamera.transform.position;

                bool isLightActive = strength > .5f;

                colliders[i].UpdateBounds();

                // Non-zero only when the light is on and the player overlaps this collider's box
                // grown by 0.1, in which case it is the distance from the light to the player.
                // Otherwise it is 0, which passes both radius tests.
                var distanceFromPlayer =
                    isLightActive && colliders[i].CheckPlayerConflict(playerLayerMask, .1f) ?
                        Vector3.Distance(LanternProperties.LightPosition, playerPosition) :
                        0f;
                var distanceToLantern =
                    Vector3.Distance(colliders[i].ClosestPointOnBounds(LanternProperties.LightPosition),
                                     LanternProperties.LightPosition);

                // Example: a radius of 2 gives 4, so a collider whose nearest bound point is 3
                // units from the light is in range.
                float lightRadius = LanternProperties.radius + 2f;
                if (invertCollision)
                {
                    // An inverted collider turns off only while the light is on, the collider is
                    // in range and any overlapping player is also in range.
                    colliders[i].collider.enabled =
                        !isLightActive || distanceToLantern > lightRadius || distanceFromPlayer > lightRadius;
                }
                else
                {
                    // A revealed collider turns on only while lit and in range. With
                    // preventRevealConflict, a collider that is currently off stays off while the
                    // player overlaps it, but one that is already on stays on.
                    colliders[i].collider.enabled = isLightActive &&
                            distanceToLantern < lightRadius &&
                            distanceFromPlayer < lightRadius &&
                            (!preventRevealConflict ||
                             colliders[i].collider.enabled ||
                             !colliders[i].CheckPlayerConflict(playerLayerMask));
                }
            }
        }

        private void OnDrawGizmos()
        {
            // TryGetComponent lets the icon draw before Awake has cached the renderer.
            if (renderer != null ||
                TryGetComponent(out renderer))
            {
                Gizmos.DrawIcon(renderer.bounds.center, "LanternGizmo.png");
            }

            for (int i = 0; colliders != null && i < colliders.Length; i++)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawWireCube(colliders[i].bounds.center, colliders[i].bounds.size);
            }
        }

        string IEquipmentTarget.RelatedEquipmentKey => "equip_lantern";

        float IEquipmentTarget.RelevantRange => 2f;

        float IEquipmentTarget.GetDistanceToTarget(Vector3 sourcePosition)
        {
            // With no colliders, the target reports itself as out of range.
            if (colliders.Length == 0)
            {
                return float.MaxValue;
            }

            return colliders.Min(instance =>
            {
                if (instance == null)
                {
                    return float.MaxValue;
                }

                return Vector3.Distance(instance.ClosestPointOnBounds(sourcePosition), sourcePosition);
            });
        }

        /// <summary>
        /// Wraps one collider so its bounds stay usable while it is disabled, because Unity reports
        /// empty bounds for a disabled collider.
        /// </summary>
        private class ColliderInstance
        {
            public readonly Collider collider;
            public Bounds bounds;
            private readonly BoxCollider boxCollider;

            private Vector3 position;

            public ColliderInstance(Collider collider)
            {
                this.collider = collider;
                if (collider.GetType() == typeof(BoxCollider))
                {
                    boxCollider = collider as BoxCollider;
                }

                bool isInitiallyEnabled = collider.enabled;
                // The collider is briefly enabled so its real bounds can be read, then its
                // original state is restored.
                collider.enabled = true;
                UpdateBounds();
                collider.enabled = isInitiallyEnabled;
            }

            public void UpdateBounds()
            {
                if (collider.enabled)
                {
                    bounds = collider.bounds;
                    position = collider.transform.position;
                }
                else
                {
                    // While disabled, the last real bounds are shifted by however far the
                    // transform has moved; rotation and scale changes are not applied.
                    Vector3 newPosition = collider.transform.position;
                    Vector3 offset = newPosition - position;

                    bounds.center += offset;
                    position = newPosition;
                }
            }

            public bool CheckPlayerConflict(int playerLayerMask, float offset = 0f)
            {
                // Half the offset is added to each half-extent, so 0.1 widens each side by 0.05
                // and the full box by 0.1.
                Vector3 offsetVector = Vector3.one * offset / 2f;
                if (boxCollider != null)
                {
                    var transform = boxCollider.transform;
                    // Box colliders are tested as their rotated, scaled box; other colliders use
                    // the cached axis-aligned bounds.
                    return Physics.CheckBox(transform.TransformPoint(boxCollider.center),
                                            Vector3.Scale(boxCollider.size, transform.lossyScale) / 2f +
                                            offsetVector,
                                            transform.rotation,
                                            playerLayerMask);
                }

                return Physics.CheckBox(bounds.center, bounds.extents + offsetVector, Quaternion.identity,
                                        playerLayerMask);
            }

            public Vector3 ClosestPointOnBounds(Vector3 source)
            {
                return bounds.ClosestPoint(source);
            }
        }
    }
}
