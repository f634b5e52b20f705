using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
	/// <summary>
	/// A grouping of quest elements that will move and change size fluidly.
	/// </summary>
	public class InventoryQuestColumn : MonoBehaviour
	{
		[PublicAPI]
		private enum ExtraSpaceAllocation
		{
			None,
			ToSelected,
			ToAll
		}
		
		[SerializeField]
		private InventoryQuestElement[] questElements = System.Array.Empty<InventoryQuestElement>();
		[SerializeField, Min(0)]
		private float spacing = 25f;
		[SerializeField]
		private ExtraSpaceAllocation extraSpaceAllocation;

		private readonly List<ElementData> allElementData = new List<ElementData>();
		private readonly List<ElementData> elementData = new List<ElementData>();

		private RectTransform rectTransform;
		
		// When the instance is reenabled, remember to fire the flag that will snap the layout
		private bool immediatelyLayout;
		
		public class ElementData
		{
			public readonly InventoryQuestElement element;
			public float MinimumHeight { get; private set; }
			public float DesiredHeight { get; private set; }
			public bool IsPriority { get; private set; }
			public float AllocatedBudget { get; private set; }
			private float virtualVelocity;
			public float VirtualHeight { get; private set; }
			public float FinalHeight { get; private set; }

			public ElementData(InventoryQuestElement element)
			{
				this.element = element;
			}
			
			public void WriteElementData(float minimumHeight, float desiredHeight, bool isPriority)
			{
				MinimumHeight = minimumHeight;
				DesiredHeight = desiredHeight;
				IsPriority = isPriority;
			}

			public void ResetBudget()
			{
				AllocatedBudget = 0;
			}
			
			public void GrantBudget(float value)
			{
				AllocatedBudget += value;
			}

			/// <summary>
			/// Snapping sets the height straight to its budget and zeroes the velocity; otherwise
			/// the height eases toward the budget over about 0.1 seconds.
			/// </summary>
			public void UpdateVirtualLayoutData(bool immediatelyLayout)
			{
				if (immediatelyLayout)
				{
					VirtualHeight = AllocatedBudget;
					virtualVelocity = 0;
				}
				else
				{
					VirtualHeight = MathExtensions.SmoothDamp(VirtualHeight, AllocatedBudget, ref virtualVelocity, 0.1f);
				}
			}

			public void WriteFinalLayoutData(float finalHeight)
			{
				FinalHeight = Mathf.Max(MinimumHeight, finalHeight);
			}
		}
		
		
		private void Awake()
		{
			rectTransform = GetComponent<RectTransform>();
			
			// Cache all elements for runtime shuffling
			allElementData.Clear();
			foreach (InventoryQuestElement questElement in questElements)
			{
				allElementData.Add(new ElementData(questElement));
			}
		}

		private void OnEnable()
		{
			// No matter how frames pass or time elapses, the next update/late update should snap the layout
			// When this value gets set back to false, its only passed to the smooth damp interpolation
			immediatelyLayout = true;
		}
		
		private void LateUpdate()
		{
			// Early quit -> only one element so it may as well take up the entire space available to the column
			if (elementData.Count == 1)
			{
				ElementData data = elementData[0];

				// Special case where if there is no quests listed, then we will always want to layout
				// the single element (which will be a fallback instance) in a consistent spot
				if (data.element.IsFallback)
				{
					Rect rect = rectTransform.rect;
					float height = rect.height;
					data.element.WriteData(data); // Ignore the case where they are selected
					
					// Centres the fallback vertically: with a 500 tall column and a 300 tall
					// element, y is -100.
					float targetHeight = Mathf.Min(data.element.GetMaxHeight(), height); // Min because we need backgrounds to not jiggle when holding the input
					float y = -(height - targetHeight) / 2f;
					elementData[0].element.Layout(y, targetHeight);
				}
				else
				{
					elementData[0].element.Layout(0f, data.element.GetMaxHeight());
				}
				return;
			}
			
			// Group all the included data and measurements up
			float availableHeight = rectTransform.rect.height - spacing * (elementData.Count - 1);
			{
				float minimumHeightSum = 0f;
				float desiredHeightSum = 0f;

				float virtualBudget = availableHeight;
				
				// Write all new element data for the frame	
				foreach (ElementData data in elementData)
				{
					data.element.WriteData(data);
					data.ResetBudget();
					// Minimums are granted first, in list order, so each element gets its floor
					// before any element grows.
					Allocate(data, data.MinimumHeight);

					if (!data.IsPriority)
					{
						minimumHeightSum += data.MinimumHeight;
						desiredHeightSum += data.DesiredHeight;
					}
				}

				// Expand within our ranges of having to move and compress additional elements around
				{
					foreach (ElementData data in elementData.Where(data => data.IsPriority))
					{
						// Selected elements grow to their full desired height before the
						// non-priority elements take their share.
						Allocate(data, data.DesiredHeight - data.AllocatedBudget);
					}
					// Non-priority elements share what is left after minimums and priority growth,
					// in proportion to their unmet desire. Example: 300 left with desired minus
					// minimum summing to 600 gives t = 0.5, so each gets half its remaining want.
					// The max with 1 keeps the divide safe when nothing wants to grow.
					float nonPriorityT = Mathf.Clamp01(virtualBudget / Mathf.Max(desiredHeightSum - minimumHeightSum, 1f));
					foreach (ElementData data in elementData.Where(data => !data.IsPriority))
					{
						Allocate(data, (data.DesiredHeight - data.AllocatedBudget) * nonPriorityT);
					}

					// Anything still left after desires are met is handed out as extra space, or
					// stays unused when set to None.
					switch (extraSpaceAllocation)
					{
						// Split remaining virtual pixels as offsets linearly between all elements
						case ExtraSpaceAllocation.ToAll:

							float toAll = virtualBudget / elementData.Count;
							foreach (ElementData data in elementData)
							{
								Allocate(data, toAll);
							}

							break;
					
						// Split remaining virtual pixels as offsets linearly between only selected elements
						case ExtraSpaceAllocation.ToSelected:

							int priorityCount =
								elementData.Count(data => data.IsPriority);
							float toSelected = virtualBudget / Mathf.Max(priorityCount, 1);
							foreach (ElementData data in elementData.Where(data => data.IsPriority))
							{
								Allocate(data, toSelected);
							}

							break;
					}
				}

				// Every grant is drawn from one shared budget and clamped to what remains, so the
				// total handed out never exceeds the available height and a negative request
				// grants nothing. Grants happen in order, so earlier elements win when space runs
				// short.
				void Allocate(ElementData data, float value)
				{
					// Final value is always clamped within the available range
					float clampedValue = Mathf.Clamp(value, 0f, virtualBudget);
					data.GrantBudget(clampedValue);

					virtualBudget -= clampedValue;
				}
			}

			// Both smooth the effects of moving the cursor and resizing elements
			foreach (ElementData data in elementData)
			{
				data.UpdateVirtualLayoutData(immediatelyLayout);
			}
			
			// When the instance is reenabled, remember to fire the flag that will snap the layout
			// Flag only exists in one frame
			immediatelyLayout = false;
		
			// Then, write the final result to the objects in the column
			// Proportion heights linearly down such that everything is fully visible
			// This will only happen in the event that there are too many elements in a column
			// Elements won't resize past their minimum allocated heights
			{
				float virtualHeightSum = elementData.Sum(data => data.VirtualHeight);
				// Shrinks every smoothed height by the same factor only when the sum overshoots.
				// Example: 600 available against 800 gives 0.75. WriteFinalLayoutData then keeps
				// each element at or above its minimum, so the column can still overflow.
				float desiredT = Mathf.Clamp01(availableHeight / virtualHeightSum);
				foreach (ElementData data in elementData)
				{
					data.WriteFinalLayoutData(data.VirtualHeight * desiredT);
				}
		
				// Layout elements vertically seperated by spacing from their top to bottom
				float offset = 0f;
				foreach (ElementData data in elementData)
				{
					data.element.Layout(offset, data.FinalHeight);
					// Offsets run downward from the top, so y becomes more negative with each
					// element.
					offset -= data.FinalHeight + spacing;
				}
			}
		}
		
		/// <summary>
		/// Clear element data and only gather entries that should be visible to the player.
		/// </summary>
		public void FindValidEntries()
		{
			elementData.Clear();
			foreach (ElementData data in allElementData.Where(data => data.element.IsValid))
			{
				elementData.Add(data);
			}
		}
	}
}
