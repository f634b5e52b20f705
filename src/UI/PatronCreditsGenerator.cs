/*
 * Builds columns of patron names from a text asset and reveals them gradually. Generate is run
 * from an inspector button. It empties every column, deals the non-empty lines round-robin to the
 * columns, cuts each column's share into blocks of a fixed line count, and creates one
 * TextMeshProUGUI per block, recording them in textMeshes. At runtime, every recorded text is
 * disabled on Awake and on disable. On enable, a coroutine turns them back on one per frame, in
 * creation order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace ObraNex.ENA4.UI
{
    public class PatronCreditsGenerator : MonoBehaviour
    {
        [SerializeField] private TextAsset textAsset;
        [SerializeField] private VerticalLayoutGroup[] columns = Array.Empty<VerticalLayoutGroup>();
        [SerializeField] private int rowCount = 16;
        [SerializeField] private List<TMP_Text> textMeshes = new List<TMP_Text>();

        private void Awake()
        {
            DisableAll();
        }

        private void OnEnable()
        {
            StartCoroutine(EnableOnePerFrame());
        }

        private void OnDisable()
        {
            StopAllCoroutines();
            DisableAll();
        }

        private void DisableAll()
        {
            foreach (TMP_Text textMesh in textMeshes)
            {
                textMesh.enabled = false;
            }
        }

        private IEnumerator EnableOnePerFrame()
        {
            foreach (TMP_Text textMesh in textMeshes)
            {
                // The yield comes before enabling, so the first block appears one frame after
                // enable and each later block one frame after the one before it.
                yield return null;
                textMesh.enabled = true;
            }
        }

        [Button]
        public void Generate()
        {
            textMeshes.Clear();
            
            List<Queue<string>> lists = new List<Queue<string>>();
            
            foreach (VerticalLayoutGroup column in columns)
            {
                lists.Add(new Queue<string>());
                while (column.transform.childCount > 0)
                {
                    // The child is destroyed immediately, which shrinks childCount, so index 0
                    // always refers to the next remaining child.
                    DestroyImmediate(column.transform.GetChild(0).gameObject);
                }
            }
            
            int listIndex = 0;

            // assign the lines in a round robin fashion to each queue
            string[] lines = textAsset.text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                lists[listIndex].Enqueue(line);
                listIndex = (listIndex + 1) % lists.Count;
            }

            StringBuilder stringBuilder = new StringBuilder();

            void CreateTextMesh(Transform parent)
            {
                GameObject go = new GameObject("Output");

                RectTransform rect = go.AddComponent<RectTransform>();
                rect.SetParent(parent);
                rect.localScale = Vector3.one;

                TMP_Text tmpText = go.AddComponent<TextMeshProUGUI>();
                // The builder is shared across blocks. Its text is copied into the new mesh and
                // then cleared, so the next block starts empty.
                tmpText.text = stringBuilder.ToString();
                tmpText.fontSize = 24;
                stringBuilder.Clear();
                
                textMeshes.Add(tmpText);
            }
            
            // The first queue holds the most lines, because round-robin dealing gives it any
            // remainder. height is the number of lines per block, and rowCount divides that first
            // queue. For example, 100 lines over 3 columns put 34 in the first queue. With
            // rowCount 16, height is ceil(34 / 16) = 3, so that column gets 11 blocks of 3 lines
            // and one block of 1.
            int height = Mathf.CeilToInt((float)lists[0].Count / rowCount);

            // pop them off, starting a new text block at each maximum height and moving to the next column when we run out of names
            for (int i = 0; i < lists.Count; i++)
            {
                // Queue i was filled for columns[i], so the index ties each share of names to its
                // column.
                VerticalLayoutGroup column = columns[i];
                Queue<string> list = lists[i];

                int h = 0;
                while (list.Count > 0)
                {
                    stringBuilder.AppendLine(list.Dequeue());

                    h++;
                    if (h >= height)
                    {
                        CreateTextMesh(column.transform);
                        h = 0;
                    }
                }
                // Writes out the partial block left when a column's line count is not a multiple
                // of height.
                if(h > 0)
                    CreateTextMesh(column.transform);
            }
        }
    }
}
