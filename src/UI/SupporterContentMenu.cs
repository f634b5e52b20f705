/*
 * Runs the supporter content menu. On enable it takes the loader's collection set, ensures there
 * is a collection button per collection, selects a collection and writes the unlock progress text.
 * LoadCollection is the central path: it records the index and collection, sets the title and
 * access state, and fills either the single big content button or the content grid. It then raises
 * CollectionChanged for the collection buttons and rebuilds the action emitter. Content buttons
 * call OpenContentAtIndex to show an item. Two emitter actions, offered only with supporter
 * ownership, open confirmation windows that force access to a locked collection or open the extras
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using LMirman.Utilities;
using LMirman.Utilities.UI;
using NaughtyAttributes;
using Rewired;
using TMPro;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    [PublicAPI]
    public class SupporterContentMenu : MonoBehaviour
    {
        public static readonly Color SupporterColor = new Color(1f, 1f, .5f);

        /// <summary>
        /// Starts with an empty delegate, so it can be raised without a null check even when
        /// nothing has subscribed.
        /// </summary>
        public event Action CollectionChanged = delegate { };

        [BoxGroup("Collection Buttons")]
        [SerializeField]
        [Required]
        private RectTransform collectionButtonParent;

        [BoxGroup("Collection Buttons")]
        [SerializeField]
        [Required]
        private GameObject collectionButtonPrefab;
        
        /// <summary>
        /// Buttons already in this list are reused. OnEnable only adds buttons, never destroys
        /// surplus ones, and hides any button without a collection.
        /// </summary>
        [BoxGroup("Collection Buttons")]
        [SerializeField]
        private System.Collections.Generic.List<SupporterCollectionMenuButton> menuButtons = new System.Collections.Generic.List<SupporterCollectionMenuButton>();

        [BoxGroup("Components")]
        [SerializeField]
        [Required]
        private CanvasGroup canvasGroup;

        [BoxGroup("Components")]
        [SerializeField]
        [Required]
        private ActionEmitter actionEmitter;

        [BoxGroup("Components")]
        [SerializeField]
        [Required]
        private TMP_Text titleTextMesh;

        [BoxGroup("Components")]
        [SerializeField]
        [Required]
        private TMP_Text missingCollectableTextMesh;

        [BoxGroup("Components")]
        [SerializeField]
        [Required]
        private SupporterContentWindow supporterContentWindow;

        /// <summary>
        /// Each button's content slot is its array position, assigned in Awake.
        /// </summary>
        [BoxGroup("Components")]
        [SerializeField]
        private SupporterContentMenuButton[] contentButtons = new SupporterContentMenuButton[12];

        /// <summary>
        /// Used instead of the grid when a collection has exactly one content item; its slot index
        /// is fixed at 0.
        /// </summary>
        [BoxGroup("Components")]
        [SerializeField]
        [Required]
        private SupporterContentMenuButton theBigContentButton;

        [BoxGroup("Progress")]
        [SerializeField]
        [Required]
        private TMP_Text progressTextMesh;

        [BoxGroup("Progress")]
        [SerializeField]
        private Color progressTextColor = Color.white;

        [BoxGroup("Progress")]
        [SerializeField]
        private Color perfectProgressTextColor = Color.yellow;

        /// <summary>
        /// -1 before any load, or when the loaded collection was not found in the set.
        /// </summary>
        public int Index => currentValue.Item1;
        public SupporterContentCollection Collection => currentValue.Item2;
        /// <summary>
        /// Copied from the loader on each enable, so a newly loaded set appears only after the menu
        /// is re-enabled.
        /// </summary>
        [CanBeNull] public SupporterContentCollectionSet CollectionSet { get; private set; }

        /// <summary>
        /// True when the current collection is unlocked or access was forced; decides whether the
        /// override action is offered.
        /// </summary>
        private bool hasAccess;
        /// <summary>
        /// Starts at (-1, null) so Index and Collection report nothing loaded until LoadCollection
        /// runs.
        /// </summary>
        private (int, SupporterContentCollection) currentValue = (-1, null);
        private Player player;

        private ActionEmitter.ActionEvent overrideAccessAction;
        private ActionEmitter.ActionEvent openExtrasDirectoryAction;

        private void Awake()
        {
            // Must run before any SetButton call or click, because SetButton reads Index to choose
            // its content slot.
            void InitializeContentButtons()
            {
                theBigContentButton.Index = 0;
                theBigContentButton.SupporterContentMenu = this;
                for (int i = 0; i < contentButtons.Length; i++)
                {
                    SupporterContentMenuButton current = contentButtons[i];
                    current.Index = i;
                    current.SupporterContentMenu = this;
                }
            }

            // Both actions are built once here; UpdateActionEmitter only places or clears them.
            void InitializeActionEmitter()
            {
                overrideAccessAction = new ActionEmitter.ActionEvent()
                {
                    name = "Посмотреть контент",
                    onTrigger = new UnityEngine.Events.UnityEvent(),
                };
                overrideAccessAction.onTrigger.AddListener(OnOverrideAccessAction);
                openExtrasDirectoryAction = new ActionEmitter.ActionEvent
                {
                    name = "Изучить бонусные файлы",
                    onTrigger = new UnityEngine.Events.UnityEvent(),
                };
                openExtrasDirectoryAction.onTrigger.AddListener(OnViewExtrasAction);
            }

            InitializeContentButtons();
            InitializeActionEmitter();
        }

        private void OnEnable()
        {
            void InitializeCollectionButtons()
            {
                // Zero when the set has not loaded; then no buttons are created and every existing
                // one is hidden.
                int buttonsNeeded = CollectionSet != null ? CollectionSet.Collections.Count : 0;
                while (menuButtons.Count < buttonsNeeded)
                {
                    GameObject buttonObject = Instantiate(collectionButtonPrefab, collectionButtonParent);
                    menuButtons.Add(buttonObject.GetComponent<SupporterCollectionMenuButton>());
                }

                for (int i = 0; i < menuButtons.Count; i++)
                {
                    // Buttons past the set's count, or at a null entry, get null and are hidden.
                    // SetCollection is skipped for them, so they keep their old data while hidden.
                    SupporterContentCollection collection = CollectionSet != null && CollectionSet.Collections.InBounds(i) ? CollectionSet.Collections[i] : null;
                    SupporterCollectionMenuButton button = menuButtons[i];
                    button.gameObject.SetActive(collection != null);

                    if (collection != null)
                    {
                        // Also reactivates the button and, on its first call, subscribes it to
                        // CollectionChanged.
                        button.SetCollection(this, collection);
                    }
                }
            }

            void SelectFirstCollection()
            {
                if (CollectionSet == null)
                {
                    // Null goes to the collection overload, which clears the title, access state
                    // and every content button.
                    LoadCollection(null);
                    return;
                }

                // Defaults to 0, so the first entry is picked when no collection is unseen.
                // Example: for entries A (seen), null, C (unseen), the null is skipped and index 2
                // is loaded.
                int firstExtraCollectionIndex = 0;
                for (int i = 0; CollectionSet != null && i < CollectionSet.Collections.Count; i++)
                {
                    SupporterContentCollection current = CollectionSet.Collections[i];
                    if (current == null)
                    {
                        continue;
                    }

                    if (MetaSaveFile.Current != null && MetaSaveFile.Current.GetIsExtraUnseen(current.SaveKey))
                    {
                        firstExtraCollectionIndex = i;
                        break;
                    }
                }

                // The int overload ignores an out-of-range index, so an empty set leaves the
                // previous selection in place.
                LoadCollection(firstExtraCollectionIndex);
            }

            void SetProgressText()
            {
                int possibleCount = CollectionSet != null ? CollectionSet.Collections.Count : 0;
                int unlockedCount = CollectionSet != null ? CollectionSet.Collections.Count(collection => collection.HasUnlockAccess) : 0;

                // The perfect color is used only when at least one collection exists and every one
                // is unlocked.
                progressTextMesh.color = possibleCount > 0 && unlockedCount >= possibleCount ? perfectProgressTextColor : progressTextColor;
                // Example: 3 of 4 unlocked gives "3/4 - " followed by 0.75 as a whole percent in
                // the current culture's format. An empty set gives 0/0 with zero percent.
                progressTextMesh.text = $"{unlockedCount}/{possibleCount} - {(possibleCount > 0 ? (float)unlockedCount/possibleCount : 0):P0}";
            }

            // Set before the three helpers, because each of them reads CollectionSet.
            CollectionSet = SupporterContentLoader.CollectionSet;
            
            InitializeCollectionButtons();
            SelectFirstCollection();
            SetProgressText();
        }

        private void Update()
        {
            // Rechecked every frame, so the menu accepts input only while UIFunctions does not
            // report focus.
            canvasGroup.interactable = !UIFunctions.IsFocused;
        }

        private void OnOverrideAccessAction()
        {
            // Confirming calls ForceAccessToCollection and cancelling does nothing. The window
            // prefab is loaded from Resources on every request.
            UIFunctions.CreateConfirmationWindow(new ENAConfirmationWindow.CustomRequest(ForceAccessToCollection, () => { }, "Посмотреть контент?", "Вы уверены, что хотите просмотреть содержимое, прежде чем искать секрет?", "Да", "Нет", 1.25f), Resources.Load<GameObject>("UI/Confirmation Window"), GetComponentInParent<Canvas>());
        }

        private void OnViewExtrasAction()
        {
            // Confirming runs OpenExtrasDirectory; the prefab and canvas are resolved the same way
            // as for the override window.
            UIFunctions.CreateConfirmationWindow(new ENAConfirmationWindow.CustomRequest(OpenExtrasDirectory, () => { }, "Изучить бонусные файлы?",
                "Спонсорское издание включает в себя обои, гифки и другое. Хотите посмотреть их прямо сейчас?\n\n<color=yellow>Это откроет файловый менеджер вашей системы.</color>", "Да", "Нет", 4f), Resources.Load<GameObject>("UI/Confirmation Window"), GetComponentInParent<Canvas>());
        }

        public void LoadCollection(int index)
        {
            // A missing set or an out-of-range index returns with no change, unlike the collection
            // overload, which accepts null.
            if (CollectionSet == null || !CollectionSet.Collections.InBounds(index)) { return; }
            
            // Passes the known index so the other overload skips its IndexOf search.
            LoadCollection(CollectionSet.Collections[index], index);
        }

        public void LoadCollection([CanBeNull] SupporterContentCollection collection, int index = -1)
        {
            void UpdateContentButtons()
            {
                // Exactly one item uses the big button and hides every grid button. Otherwise,
                // including a null collection, the big button is hidden and each grid button shows
                // its own slot or hides itself.
                if (collection != null && collection.Contents.Length == 1)
                {
                    theBigContentButton.SetButton(collection);

                    foreach (SupporterContentMenuButton button in contentButtons)
                    {
                        button.SetButton(null);
                    }
                    return;
                }
                
                theBigContentButton.SetButton(null);

                foreach (SupporterContentMenuButton button in contentButtons)
                {
                    button.SetButton(collection);
                }
            }
            
            // Searched only when no index was given; IndexOf returns -1 when the collection is
            // absent.
            if (index < 0 && CollectionSet != null) { index = CollectionSet.Collections.IndexOf(collection); }
            currentValue = (index, collection);
            titleTextMesh.text = collection != null ? collection.Title : string.Empty;
            // Access comes only from the collection here, so loading any collection resets access
            // that ForceAccessToCollection granted.
            SetHasAccess(collection != null && collection.HasUnlockAccess);
            UpdateContentButtons();
            // Raised after currentValue is updated, because the collection buttons compare their
            // target against Collection.
            CollectionChanged();
            UpdateActionEmitter();
        }

        public void OpenContentAtIndex(int index)
        {
            // The window is activated before ViewCollection is called on it.
            supporterContentWindow.gameObject.SetActive(true);
            // Opens the slot index in whichever collection is current at click time.
            supporterContentWindow.ViewCollection(currentValue.Item2, index);
        }

        public void ForceAccessToCollection()
        {
            // Without supporter ownership the request is ignored, so forced access is never
            // granted to non-owners.
            if (!DLCOwnership.OwnsSupporterEdition) { return; }
            
            SetHasAccess(true);
            // Only buttons that hold content become interactable; empty slots stay
            // non-interactable and hidden.
            theBigContentButton.SetInteractable(theBigContentButton.HasContent);
            foreach (SupporterContentMenuButton button in contentButtons)
            {
                button.SetInteractable(button.HasContent);
            }
        }

        private void OpenExtrasDirectory()
        {
            void DisplayError(string title, string description)
            {
                UIFunctions.CreateConfirmationWindow(new ENAConfirmationWindow.CustomRequest(() => { }, () => { }, title, description, "Продолжить", "Отменить", 0f), Resources.Load<GameObject>("UI/Confirmation Window"), GetComponentInParent<Canvas>());
            }
            
            try
            {
                // Climbs at most two parent levels from Application.dataPath and scans each
                // parent's subdirectories. Example: dataPath /a/b/c checks the folders in /a/b,
                // then in /a.
                DirectoryInfo parentDir = new DirectoryInfo(Application.dataPath);
                for (int i = 0; i < 2; i++)
                {
                    // Stops early at the filesystem root.
                    if (parentDir == null || parentDir.Parent == null)
                    {
                        break;
                    }

                    parentDir = parentDir.Parent;
                    foreach (DirectoryInfo directory in parentDir.EnumerateDirectories())
                    {
                        // Both prefix checks ignore case, so a folder named "supporter files" also
                        // matches.
                        if (directory.Name.StartsWith("Supporter", StringComparison.OrdinalIgnoreCase))
                        {
                            foreach (DirectoryInfo subDir in directory.EnumerateDirectories())
                            {
                                if (subDir.Name.StartsWith("Downloadable", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Opens the first match through a file URL and returns,
                                    // skipping the not-found message.
                                    Application.OpenURL($"file://{subDir.FullName}");
                                    return;
                                }
                            }
                            
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception from the directory scan is logged and shown as a generic error
                // window instead of propagating.
                Debug.LogException(e);
                DisplayError("An Error Occurred", "An unknown error occurred trying to view files. Please try again later.");
                return;
            }

            // Reached only when neither parent level held a matching folder.
            DisplayError("Бонусные файлы не найдены", "Проверьте, установлено ли DLC, и повторите попытку снова.");
        }

        private void UpdateActionEmitter()
        {
            // Cleared first, so the override action disappears once access is gained or ownership
            // is lost.
            actionEmitter.ClearActions();

            if (!DLCOwnership.OwnsSupporterEdition)
            {
                return;
            }

            if (!hasAccess)
            {
                // Slot 0 holds the override action only while access is missing; slot 1 holds the
                // extras action whenever the player has ownership.
                actionEmitter.SetAction(0, overrideAccessAction);
            }
            actionEmitter.SetAction(1, openExtrasDirectoryAction);
        }

        private void SetHasAccess(bool value)
        {
            hasAccess = value;
            // The missing-collectable notice is shown whenever access is false, including when no
            // collection is loaded.
            missingCollectableTextMesh.enabled = !value;
            UpdateActionEmitter();
        }
    }
}
