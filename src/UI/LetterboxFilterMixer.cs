/*
 * Declares a PlayableBehaviour subclass that adds no members of its own.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace ObraNex.ENA4.UI
{
    public class LetterboxFilterMixer : PlayableBehaviour
    {
    }
}
