/*
 * Chooses one of three confirmation windows when supporter content is requested, checked in order.
 * The first case is not owning the supporter edition; the second is owning it with no loaded
 * collection set; the third is owning it with content loaded but the thanks popup never dismissed.
 * Each window is built from the same Resources prefab under the nearest parent Canvas, using title
 * and description strings set in the inspector. Both buttons of the first two windows end in a
 * transition to the "extras" panel, while the third window never changes panels. If none of the
 * cases applies, nothing is shown.
 */
using JetBrains.Annotations;
using LMirman.Utilities.UI;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    [PublicAPI]
    public class MainMenuSupporterPopup : MonoBehaviour
    {
        private const uint SupporterEditionAppId = 0u;

        [Header("Has Supporter Edition")]
        [SerializeField] private string hasSupporterTitle = "Благодарим за поддержку Барбекю Мечты!";
        [SerializeField] [TextArea] private string hasSupporterDescription = "Благодарим за приобретение \"Спонсорского издания\"!";
        
        [Header("Content Not Loaded")]
        [SerializeField] private string contentUnloadedTitle = "Содержимое недоступно";
        [SerializeField] [TextArea] private string contentUnloadedDescription = "Произошла ошибка при загрузке материалов спонсорского издания. Убедитесь, что содержимое загружено, и повторите попытку.";

        [Header("Doesn't Own Supporter Edition")]
        [SerializeField] private string nonSupporterTitle = "Требуется \"Спонсорское издание\"";
        [SerializeField] [TextArea] private string nonSupporterDescription = "Данные материалы обязывают вас владеть \"Спонсорским изданием\"";
        
        [SerializeField] [Required] private MainMenuPanelGroup mainMenuPanelGroup;
        
        public void AttemptToDisplayPopup()
        {
            if (!DLCOwnership.OwnsSupporterEdition)
            {
                // Confirm opens the store page and cancel returns to extras, so either choice
                // leaves this screen.
                UIFunctions.CreateConfirmationWindow(
                    new ENAConfirmationWindow.CustomRequest(OpenStorePage, () =>
                    {
                        mainMenuPanelGroup.TransitionToPanel("extras");
                    }, nonSupporterTitle, nonSupporterDescription, "<size=33>Показать магазин", "Вернуться", 0f),
                    Resources.Load<GameObject>("UI/Confirmation Window"),
                    GetComponentInParent<Canvas>()
                );
            }
            else if (SupporterContentLoader.CollectionSet == null)
            {
                // Both buttons lead back to extras, and the cancel button's label is left empty.
                UIFunctions.CreateConfirmationWindow(
                    new ENAConfirmationWindow.CustomRequest(() =>
                    {
                        mainMenuPanelGroup.TransitionToPanel("extras");
                    }, () =>
                    {
                        mainMenuPanelGroup.TransitionToPanel("extras");
                    }, contentUnloadedTitle, contentUnloadedDescription, "Продолжить", string.Empty, 0f),
                    Resources.Load<GameObject>("UI/Confirmation Window"),
                    GetComponentInParent<Canvas>()
                );
            }
            else if (!MetaSaveFile.Current.HasDismissSupporterThanksPopup)
            {
                UIFunctions.CreateConfirmationWindow(
                    new ENAConfirmationWindow.CustomRequest(() =>
                    {
                        // Only confirming records the dismissal, so cancelling lets the thanks
                        // window appear again on the next attempt.
                        MetaSaveFile.Current.SetHasDismissSupporterThanksPopup();
                    }, () =>
                    {
                        // Do nothing
                    }, hasSupporterTitle, hasSupporterDescription, "Продолжить", string.Empty, 3),
                    Resources.Load<GameObject>("UI/Confirmation Window"),
                    GetComponentInParent<Canvas>()
                );
            }
        }

        private void OpenStorePage()
        {
            // Uses the Steam overlay when Steamworks is initialized, and otherwise opens the store
            // page through Application.OpenURL.
            if (SteamManager.Initialized)
            {
                Steamworks.SteamFriends.ActivateGameOverlayToStore(new Steamworks.AppId_t(SupporterEditionAppId), Steamworks.EOverlayToStoreFlag.k_EOverlayToStoreFlag_None);
            }
            else
            {
                Application.OpenURL($"https://store.steampowered.com/app/{SupporterEditionAppId}");
            }
            // This runs after either branch, so the menu leaves this screen however the store page
            // was opened.
            mainMenuPanelGroup.TransitionToPanel("extras");
        }
    }
}
