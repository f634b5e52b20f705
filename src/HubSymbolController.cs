/*
 * Sets this object's sprite at start to one entry of the sprites array, chosen by
 * SaveRandomizer.GetArrayIndex from the hash that hashType selects, the key and the array length.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class HubSymbolController : MonoBehaviour
    {
        [SerializeField]
        private string key;

        [SerializeField]
        private SaveRandomizerHashes.HashType hashType;

        [SerializeField]
        private Sprite[] sprites;

        private void Start()
        {
            int spriteIndex = SaveRandomizer.GetArrayIndex(SaveRandomizerHashes.GetHashByType(hashType), key, sprites.Length);
            GetComponent<SpriteRenderer>().sprite = sprites[spriteIndex];
        }
    }
}
