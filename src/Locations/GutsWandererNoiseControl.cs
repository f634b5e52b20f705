/*
 * Hides ownObject when this starts if either of two Generic save flags is set; the flags are read
 * only at Start, so later changes in the same scene do not hide it.
 */
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    public class GutsWandererNoiseControl : MonoBehaviour
    {
        [SerializeField]
        private GameObject ownObject;
        
        private static bool Blessed => SaveFile.CurrentSave.GetStruct(DataType.Generic, "BuildingBlessed", false);
        private static bool Broken => SaveFile.CurrentSave.GetStruct(DataType.Generic, "uncannyDark_BuildingFall", false);
        
        private void Start()
        {
            Invoke();
        }

        private void Invoke()
        {
            if(Blessed || Broken)
            {
                ownObject.SetActive(false);
            }
        }
    }
}
