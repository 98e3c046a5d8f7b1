/*
 * Abstract condition asset that carries an achievement identifier string.
 */
using UnityEngine;

namespace CalmeTec
{
	public abstract class UnlockConditionBase : ScriptableObject
	{
		public string SteamAchievementID = "";

		public abstract bool IsUnlocked();
	}
}
