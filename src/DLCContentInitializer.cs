/*
 * On Start, looks up ownership of the configured DLC type once and passes the result to the
 * serialized UnityEvents: the plain and the inverted bool events fire every time, then one of the
 * two parameterless events fires. Ownership is read a single time, so later changes are not
 * reflected.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4
{
    /// <summary>
    /// Invokes an event with whether or not the user owns the content.
    /// </summary>
    [AddComponentMenu("ENA/DLC Content Initializer")]
    public sealed class DLCContentInitializer : MonoBehaviour
    {
        /// <summary>
        /// Defaults to SupporterEdition when the inspector leaves it unchanged.
        /// </summary>
        [BoxGroup("Content"), Tooltip("The content to check the ownership of"), SerializeField]
        private DLCOwnership.DLCType dlcType = DLCOwnership.DLCType.SupporterEdition;

        [BoxGroup("Evaluation"), Tooltip("Invoked on start with a parameter of (true) if the content is owned and (false) if the content is not owned."), SerializeField]
        private UnityEvent<bool> ownershipCheckedEvent;

        [Foldout("Extra Events"), Tooltip("Invoked on start with a parameter of (false) if the content is owned and (true) if the content is not owned."), SerializeField]
        private UnityEvent<bool> ownershipCheckedInverseEvent;

        [Foldout("Extra Events"), Tooltip("Invoked on start ONLY when the content is owned"), SerializeField]
        private UnityEvent contentOwnedEvent;

        [Foldout("Extra Events"), Tooltip("Invoked on start ONLY when the content is NOT owned"), SerializeField]
        private UnityEvent contentNotOwnedEvent;

        private void Start()
        {
            // Queried once, so every event below receives the same answer within one Start.
            bool isOwned = DLCOwnership.OwnsContent(dlcType);

            // The null-conditional call skips an event field that is null instead of throwing.
            ownershipCheckedEvent?.Invoke(isOwned);
            // Inverted value: owned content sends false here after the event above received true.
            ownershipCheckedInverseEvent?.Invoke(!isOwned);

            // Only one branch runs, so the owned and not-owned events never both fire.
            if (isOwned)
            {
                contentOwnedEvent?.Invoke();
            }
            else
            {
                contentNotOwnedEvent?.Invoke();
            }
        }
    }
}
