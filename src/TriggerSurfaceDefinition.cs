/*
 * Tells each player's PlayerAudio when it enters or leaves this trigger's surface, keeping a set
 * of current subscribers so enter and exit calls stay paired. Disabling or destroying the
 * component sends exits to every subscriber still inside and clears the set.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    /// Indicates that a trigger has a <see cref="SurfaceDefinition"/> which takes priority over collider definitions
    /// </summary>
    [PublicAPI]
    [DisallowMultipleComponent]
    [AddComponentMenu("ENA/ Surface Definition/Surface (Trigger)")]
    public class TriggerSurfaceDefinition : MonoBehaviour
    {
        /// <summary>
        /// A capacity of 2 only presizes the set; any number of PlayerAudio instances can
        /// subscribe.
        /// </summary>
        private readonly HashSet<PlayerAudio> subscribers = new HashSet<PlayerAudio>(2);

        [SerializeField]
        private SurfaceDefinition surface;

        [Tooltip("The priority of this surface's audio. The higher the value the higher its precedence compared to other surfaces.\n\nA priority of greater than (but NOT equal to) zero will take precedence over collider based surfaces.")]
        [SerializeField]
        [Range(sbyte.MinValue, sbyte.MaxValue)]
        private sbyte priority;

        public SurfaceDefinition Surface => surface;

        public sbyte Priority => priority;

        private void OnTriggerEnter(Collider other)
        {
            if (other.TryGetPlayer(out PlayerCore player))
            {
                Subscribe(player.Audio);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.TryGetPlayer(out PlayerCore player))
            {
                Unsubscribe(player.Audio);
            }
        }

        private void OnDisable()
        {
            // Unity sends no OnTriggerExit when a trigger is disabled, so without this a
            // subscribed PlayerAudio would never receive the matching exit.
            UnsubscribeAll();
        }

        private void OnDestroy()
        {
            // When OnDisable has already run, the set is empty and this loop does nothing.
            UnsubscribeAll();
        }

        private void Subscribe(PlayerAudio playerAudio)
        {
            // HashSet.Add returns false for a PlayerAudio that is already inside, so a second
            // collider of the same player does not send a second enter.
            if (subscribers.Add(playerAudio))
            {
                playerAudio.EnterSurfaceTrigger(this);
            }
        }

        private void Unsubscribe(PlayerAudio playerAudio)
        {
            if (subscribers.Remove(playerAudio))
            {
                playerAudio.ExitSurfaceTrigger(this);
            }
        }

        private void UnsubscribeAll()
        {
            foreach (PlayerAudio player in subscribers)
            {
                player.ExitSurfaceTrigger(this);
            }

            subscribers.Clear();
        }
    }
}
