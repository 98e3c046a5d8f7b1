/*
 * Unlocked when every non-null child condition is unlocked; a null or empty list counts as
 * unlocked.
 */
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace CalmeTec
{
	[CreateAssetMenu(fileName = "UnlockConditionAnd", menuName = "UnlockCondition/And")]
	public class UnlockConditionAnd : UnlockConditionBase
	{
		[SerializeField]
		[ReorderableList]
		[FormerlySerializedAs("Conditions")]
		private List<UnlockConditionBase> _Conditions;

		public List<UnlockConditionBase> Conditions => _Conditions;

		public override bool IsUnlocked()
		{
			if (_Conditions == null)
			{
				return true;
			}
			foreach (UnlockConditionBase item in from child in _Conditions
				where child != null
				select child)
			{
				// Stops at the first locked child, so later children are not evaluated.
				if (!item.IsUnlocked())
				{
					return false;
				}
			}
			return true;
		}
	}
}
