/*
 * Keeps a capsule's name, cost and description filled with random garbage text. All three are
 * regenerated on enable. After that, every corruptRollRate seconds each field is rerolled on its
 * own with probability corruptRegenProbability. At 0.6, about 1.8 fields change per roll, and all
 * three stay unchanged 6.4% of the time.
 */
using LMirman.Utilities;
using NaughtyAttributes;
using System;
using TMPro;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
	/// <summary>
	/// Periodically regenerates corrupted garbage values for a capsule
	/// </summary>
	public class USBrightVendingCorruptCapsule : MonoBehaviour
	{
		[Header("Corruption")]
		[SerializeField, Range(0f, 1f), Tooltip("The frequency by which this capsule will attempt to regenerate random garbage values if this item is corrupt")]
		private float corruptRollRate = 0.167f;
		[SerializeField, Range(0f, 1f), Tooltip("Probability that this capsule will actually regenerate random values on a corrupt roll")]
		private float corruptRegenProbability = 0.6f;

		[Header("Components")]
		[SerializeField, Required]
		private TMP_Text itemNameTextMesh = default;
		[SerializeField, Required]
		private TMP_Text itemCostTextMesh = default;
		[SerializeField, Required]
		private TMP_Text itemDescriptionTextMesh = default;

		private readonly System.Random corruptRandomGen = new System.Random();
		private readonly CorruptTextGenerator corruptTextGenerator = new CorruptTextGenerator();
		private readonly CorruptNumberGenerator corruptNumberGenerator = new CorruptNumberGenerator(2, 9);

		private float corruptRegenTimer;

		private void OnEnable()
		{
			corruptRegenTimer = 0f;
			RegenerateAllCorruptValues();
		}
		private void Update()
		{
			corruptRegenTimer += Time.deltaTime;
			if (corruptRegenTimer > corruptRollRate)
			{
				// Subtracting the interval keeps the leftover time, but at most one roll happens
				// per frame even if several intervals have passed.
				corruptRegenTimer -= corruptRollRate;
				AttemptCorruptRegenerate();
			}
		}
		private void AttemptCorruptRegenerate()
		{
			// NextDouble returns values in [0, 1), so a probability of 1 always regenerates each
			// field.
			if (corruptRandomGen.NextDouble() <= corruptRegenProbability)
				RegenerateCorruptName();
			if (corruptRandomGen.NextDouble() <= corruptRegenProbability)
				RegenerateCorruptCost();
			if (corruptRandomGen.NextDouble() <= corruptRegenProbability)
				RegenerateCorruptDescription();
		}
		private void RegenerateAllCorruptValues()
		{
			RegenerateCorruptName();
			RegenerateCorruptCost();
			RegenerateCorruptDescription();
		}

		private void RegenerateCorruptName()
		{
			itemNameTextMesh.text = corruptTextGenerator.GetRandomSeries(8);
		}
		private void RegenerateCorruptCost()
		{
			// The cost text is always the cent sign followed by the number generator's random
			// series.
			itemCostTextMesh.text = "¢" + corruptNumberGenerator.GetRandomSeries(4);
		}
		private void RegenerateCorruptDescription()
		{
			// The description places a fixed middle line between two random series, with each part
			// on its own line.
			itemDescriptionTextMesh.text = 
				corruptTextGenerator.GetRandomSeries(12) + 
				"\nНЕ ДЛЯ ЕНЫ\n" +
				corruptTextGenerator.GetRandomSeries(12);
		}
	}
}
