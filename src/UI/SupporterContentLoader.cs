/*
 * Loads the supporter collection set through Addressables on Start and publishes it in the static
 * CollectionSet once loading succeeds. On failure it logs an error and CollectionSet stays null.
 * OnDestroy clears the static and releases the handle. The menu reads CollectionSet when it is
 * enabled, so a menu opened before the load completes sees no collections.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace ObraNex.ENA4.UI
{
    public class SupporterContentLoader : MonoBehaviour
    {
        private const string SupporterContentAddress = "Supporter Content";
        
        [CanBeNull]
        public static SupporterContentCollectionSet CollectionSet { get; private set; }
        private AsyncOperationHandle<SupporterContentCollectionSet> handle;
        
        private void Start()
        {
            handle = Addressables.LoadAssetAsync<SupporterContentCollectionSet>(SupporterContentAddress);
            handle.Completed += HandleOnCompleted;
        }

        /// <summary>
        /// Static, so whichever loader instance's load completes sets the shared property.
        /// </summary>
        private static void HandleOnCompleted(AsyncOperationHandle<SupporterContentCollectionSet> completedHandle)
        {
            if (completedHandle.Status == AsyncOperationStatus.Succeeded)
            {
                CollectionSet = completedHandle.Result;
                return;
            }

            Debug.LogError("An error occurred loading supporter content. The content may not be available for this distribution.");
        }

        private void OnDestroy()
        {
            // Cleared before the release so that no reader picks up the set after its handle is
            // released.
            CollectionSet = null;
            Addressables.Release(handle);
        }
    }
}
