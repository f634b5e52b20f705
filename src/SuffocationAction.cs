/*
 * The base for a response to the player suffocating, which receives that player.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
    public abstract class SuffocationAction : MonoBehaviour
    {
        public abstract void OnPlayerSuffocate(PlayerCore player);
    }
}
