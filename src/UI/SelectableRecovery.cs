/*
 * Restores UI selection when movement input arrives and nothing usable is selected. Each
 * LateUpdate remembers the last selected object. When the Rewired player 0 movement axes reach 0.2
 * and the selection is empty or inactive, it reselects that object if it is still active and
 * interactable. Otherwise it selects the first interactable Selectable found in the scene.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;

namespace ObraNex.ENA4.UI
{

public class SelectableRecovery : MonoBehaviour
{
    private const int MoveHorizontalActionId = 34;
    private const int MoveVerticalActionId = 35;

    private GameObject lastGameObject;
    private Player player;

    // Cached get all information so we don't unnecessarily call a heavy get-all find
    private Selectable[] allSelectables;
    private const float GetAllSelectableDelay = .5f;
    private float lastGetAllTime = float.MinValue;

    private void Start()
    {
        player = ReInput.players.GetPlayer(0);
    }

    private void LateUpdate()
    {
        if (EventSystem.current == null) return;
        
        // Remembered even if the object is later disabled; it is checked for activity before
        // reuse.
        if (EventSystem.current.currentSelectedGameObject)
        {
            lastGameObject = EventSystem.current.currentSelectedGameObject;
        }
        
        if (player.GetAxis2D(MoveHorizontalActionId, MoveVerticalActionId).magnitude >= 0.2f)
        {
            if (EventSystem.current.currentSelectedGameObject == null || !EventSystem.current.currentSelectedGameObject.activeInHierarchy)
            {
                if (lastGameObject != null && lastGameObject.activeInHierarchy && lastGameObject.TryGetComponent(out Selectable sel) && sel.interactable)
                {
                    EventSystem.current.SetSelectedGameObject(sel.gameObject);
                    return;
                }
                
                // Order comes from FindObjectsOfType, so which interactable Selectable gets picked
                // is not controlled here.
                var selectables = FindObjectsOfType<Selectable>();
                foreach (var candidate in selectables)
                {
                    // Safety null check
                    if (candidate == null || !candidate.interactable)
                    {
                        continue;
                    }

                    EventSystem.current.SetSelectedGameObject(candidate.gameObject);
                    return;
                }
            }
        }
    }

    private Selectable[] GetCandidates()
    {
        // Refreshes the list when more than 0.5s of real time has passed. Starting lastGetAllTime
        // at float.MinValue makes the first call always refresh.
        if (Mathf.Abs(Time.unscaledTime - lastGetAllTime) > GetAllSelectableDelay)
        {
            allSelectables = FindObjectsOfType<Selectable>();
            lastGetAllTime = Time.unscaledTime;
        }

        return allSelectables;
    }

}
}
