/*
 * Lets the player gain and spend a taxes currency held in the save file. Two buttons are read each
 * physics step. One spends a coin; the other overlaps a sphere in front of the view and draws from
 * every TaxesTarget deposit it finds, emitting a particle on each deposit that pays out. Update
 * shows the current balance against 100 on a child text.
 */
using Rewired;
using UnityEngine;
using LMirman.VespaIO;
using TMPro;
using ActionID = RewiredConsts.ActionID;

namespace ObraNex.ENA4
{
    public class TaxesEquipment : MonoBehaviour
    {
        /// <summary>
        /// Shared results buffer; colliders beyond the first 128 are not seen.
        /// </summary>
        private static Collider[] hits = new Collider[128];

        private static int hitCount;

        [SerializeField]
        private ParticleSystem particleSystem;

        private Player player;

        private PlayerCore playerCore;

        private TMP_Text debugText;

        private void Start()
        {
            debugText = GetComponentInChildren<TMP_Text>();

            playerCore = PlayerCore.Instance;
            player = ReInput.players.GetPlayer(0);

            if (particleSystem)
            {
                var prefab = particleSystem;
                // The configured particle system is cloned under the view point and the original
                // destroyed, so emissions follow the player's view.
                GameObject clone = Instantiate(prefab.gameObject, playerCore.ViewPoint);
                particleSystem = clone.GetComponent<ParticleSystem>();
                Destroy(prefab.gameObject);
            }
        }

        private void Update()
        {
            debugText.text =
                $"{SaveFile.CurrentSave.Inventory.TaxesCurrency}/{100}";
        }

        private void FixedUpdate()
        {
            // EquipmentUse spends one coin each physics step, whatever the name says.
            bool isDepositing = player.GetButton(ActionID.EquipmentUse);
            if (isDepositing)
            {
                SaveFile.CurrentSave.Inventory.WithdrawTaxes(1);
            }

            // EquipmentUseSecondary draws from deposits inside a 6 unit sphere centred 2 units in
            // front of the view.
            bool isWithdrawing = player.GetButton(ActionID.EquipmentUseSecondary);
            if (isWithdrawing)
            {
                // hitCount is the number of entries filled in hits this step; any older entries
                // past it are ignored.
                hitCount = Physics.OverlapSphereNonAlloc(playerCore.ViewPoint.position +
                                                     playerCore.ViewPoint.forward * 2f,
                                                         6f,
                                                         hits);
                for (int i = 0; i < hitCount; i++)
                {
                    // Only a TaxesTarget on the collider's own object counts. Each collider is
                    // handled separately, so a deposit with several colliders in range pays once
                    // per collider per step.
                    if (!hits[i].transform.TryGetComponent(out TaxesTarget target))
                    {
                        continue;
                    }

                    if (!target.ConsumeCurrency())
                    {
                        continue;
                    }

                    var bounds = hits[i].bounds;
                    // The particle starts at a random point inside the hit collider's axis-aligned
                    // bounds.
                    var emitParam = new ParticleSystem.EmitParams
                    {
                        position = new Vector3(Random.Range(bounds.min.x, bounds.max.x), Random.Range(bounds.min.y, bounds.max.y), Random.Range(bounds.min.z, bounds.max.z))
                    };
                    if (particleSystem)
                    {
                        particleSystem.Emit(emitParam, 1);
                    }
                }
            }
        }
    }
}
