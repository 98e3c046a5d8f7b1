/*
 * Unlocked once at least RequiredCount of its listed conditions are unlocked. A null list counts
 * as unlocked, and a RequiredCount of zero or less is always met.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace CalmeTec
{
	[CreateAssetMenu(fileName = "UnlockConditionCount", menuName = "UnlockCondition/Count")]
	public class UnlockConditionCount : UnlockConditionBase
	{
		[SerializeField]
		[ReorderableList]
		protected List<UnlockConditionBase> Conditions;

		[Tooltip("This many of the unlock conditions are required to be unlocked for this one to be unlocked")]
		[SerializeField]
		private int RequiredCount;

		public override bool IsUnlocked()
		{
			if (Conditions == null)
			{
				return true;
			}
			return UnlockedCount >= RequiredCount;
		}

		private int UnlockedCount
		{
			get
			{
				if (Conditions == null)
				{
					return 0;
				}
				int count = 0;
				// An empty slot counts as locked.
				foreach (UnlockConditionBase condition in Conditions)
				{
					if (condition != null && condition.IsUnlocked())
					{
						count++;
					}
				}
				return count;
			}
		}

		public string GetText()
		{
			// Progress label, for example "2 / 3" when two conditions are unlocked and three are
			// required.
			return UnlockedCount + " / " + RequiredCount;
		}

		public void OnValidate()
		{
			// Runs as the editor's validation hook: a requirement larger than the list can never
			// be met, so it is reported as an error.
			if (Conditions != null && RequiredCount > Conditions.Count)
			{
				Debug.LogError("Unlock condition requires more conditions to be unlocked than it has conditions. Fix this by reducing Required Count.", this);
			}
		}
	}
}
