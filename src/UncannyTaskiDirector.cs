/*
 * Keeps the $taskiVisible dialogue variable in the save in step with the scene, and shows or hides
 * the desert, maze and barco Taski objects according to saved dialogue flags. Start writes the
 * serialized taskiVisible value. IsTaskiVisible and UpdateTaskiPosition are public entry points
 * that re-read $phonecalled_coral, $taskihired_CoralGlasses and $jobhunting_taski on each call.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ObraNex.ENA4
{
    public class UncannyTaskiDirector : MonoBehaviour
    {
        [SerializeField]
        private GameObject desertTaski;

        [SerializeField]
        private GameObject mazeTaski;

        [SerializeField]
        private GameObject barcoTaski;

        [SerializeField]
        private bool taskiVisible;

        private bool taskiHired;

        private void Start()
        {
            SaveFile.CurrentSave.SetStruct(DataType.Dialogue, "$taskiVisible", taskiVisible, true);
        }

        public void IsTaskiVisible(bool visible)
        {
            taskiVisible = visible;
            SaveFile.CurrentSave.SetStruct(DataType.Dialogue, "$taskiVisible", visible, true);
            // Once $phonecalled_coral is set, both the desert and maze objects are hidden whatever
            // the visible value.
            if (SaveFile.CurrentSave.GetStruct(DataType.Dialogue, "$phonecalled_coral", false))
            {
                if (desertTaski != null)
                {
                    desertTaski.SetActive(false);
                }

                if (mazeTaski != null)
                {
                    mazeTaski.SetActive(false);
                }
            }
        }

        public void UpdateTaskiPosition(bool inBarco)
        {
            taskiHired = SaveFile.CurrentSave.GetStruct(DataType.Dialogue, "$taskihired_CoralGlasses", false);

            bool jobHunting =
                SaveFile.CurrentSave.GetStruct(DataType.Dialogue, "$jobhunting_taski", false);

            bool calledCoral =
                SaveFile.CurrentSave.GetStruct(DataType.Dialogue, "$phonecalled_coral", false);

            // After $phonecalled_coral is set, this method leaves $taskiVisible unchanged.
            if (!calledCoral)
            {
                SaveFile.CurrentSave.SetStruct(DataType.Dialogue,
                    "$taskiVisible",
                    !inBarco,
                    true);
            }

            // Example: with job hunting set, Coral not called and inBarco false, the desert object
            // is shown; with inBarco true it is hidden.
            if (jobHunting && !calledCoral && desertTaski != null)
            {
                desertTaski.SetActive(!inBarco);
            }

            if (calledCoral)
            {
                if (desertTaski != null)
                {
                    desertTaski.SetActive(false);
                }

                if (mazeTaski != null)
                {
                    mazeTaski.SetActive(false);
                }
            }

            bool taskiInBarco = inBarco && taskiHired && calledCoral;

            // Runs only when inBarco, hired and called are all true and all three objects are
            // assigned; any false flag leaves the barco object as it was and $taski_inBarco
            // unwritten.
            if (taskiInBarco && desertTaski != null && barcoTaski != null && mazeTaski != null)
            {
                SaveFile.CurrentSave.SetStruct(DataType.Dialogue, "$taski_inBarco", taskiInBarco, true);
                desertTaski.SetActive(false);
                mazeTaski.SetActive(false);
                barcoTaski.SetActive(true);
            }
        }
    }
}
