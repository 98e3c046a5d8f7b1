/*
 * A leaf condition asset whose unlocked state is held by UnlockManager; the State enum names the
 * stages that graph nodes read for it.
 */
using UnityEngine;

namespace CalmeTec
{
	[CreateAssetMenu(fileName = "UnlockCondition", menuName = "UnlockCondition/Simple")]
	public class UnlockCondition : UnlockConditionBase
	{
		public enum State
		{
			Locked = 0,
			JustUnlocked = 1,
			PreviouslyUnlocked = 2,
			ReUnlocked = 3,
		}

		public override bool IsUnlocked()
		{
			return UnlockManager.IsUnlocked(this);
		}
	}
}
