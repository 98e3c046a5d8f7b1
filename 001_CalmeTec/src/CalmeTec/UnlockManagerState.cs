/*
 * Holds one snapshot of unlock progress: the set of unlocked conditions plus a per-condition
 * label, both resolved against the shared full list and name lookup it is given. Unlock records a
 * condition and sends Steam achievement IDs. The comma-separated string form round-trips through
 * GetUnlocksCompleteString and the parsing constructor. The completion ratio and percentage are
 * computed over the full list.
 */
using System.Collections.Generic;
using System.Globalization;

namespace CalmeTec
{
    public class UnlockManagerState
    {
        readonly UnlockConditionList AllUnlockConditions;

        readonly Dictionary<string, UnlockCondition> AllUnlockConditionsByName;
        /// <summary>
        /// This set alone decides IsUnlocked, the saved string and the completion ratio.
        /// UnlockConditionStates only labels entries and can hold labels for conditions missing
        /// from this set.
        /// </summary>
        HashSet<UnlockCondition> UnlockConditionsUnlocked;
        Dictionary<UnlockCondition, UnlockCondition.State> UnlockConditionStates;

        public UnlockManagerState(UnlockConditionList allUnlockConditions,
            Dictionary<string, UnlockCondition> allUnlockConditionsByName)
        {
            AllUnlockConditions = allUnlockConditions;
            AllUnlockConditionsByName = allUnlockConditionsByName;
            UnlockConditionStates = new Dictionary<UnlockCondition, UnlockCondition.State>();
            UnlockConditionsUnlocked = new HashSet<UnlockCondition>();
        }

        public UnlockManagerState(UnlockConditionList allUnlockConditions,
            Dictionary<string, UnlockCondition> allUnlockConditionsByName, string unlocksString)
        {
            AllUnlockConditions = allUnlockConditions;
            AllUnlockConditionsByName = allUnlockConditionsByName;
            UnlockConditionStates = new Dictionary<UnlockCondition, UnlockCondition.State>();
            UnlockConditionsUnlocked = new HashSet<UnlockCondition>();

            // Names with no matching condition are skipped, and each match counts as unlocked and
            // is labelled PreviouslyUnlocked. For example, "A,B" with only A known yields one
            // unlocked condition.
            var splits = unlocksString.Split(',');
            for (var i = 0; i < splits.Length; i++)
            {
                if (!AllUnlockConditionsByName.TryGetValue(splits[i], out var condition)) 
                    continue;
                UnlockConditionsUnlocked.Add(condition);
                UnlockConditionStates[condition] = UnlockCondition.State.PreviouslyUnlocked;
            }
        }

        public void Unlock(UnlockCondition condition)
        {
            if (condition == null)
                return;
            
            var wasUnlocked = UnlockConditionsUnlocked.Contains(condition);
            UnlockConditionsUnlocked.Add(condition);

            // A first unlock gives JustUnlocked. Unlocking a condition already in the set gives
            // ReUnlocked, including conditions loaded as PreviouslyUnlocked.
            if (wasUnlocked)
                UnlockConditionStates[condition] = UnlockCondition.State.ReUnlocked;
            else
                UnlockConditionStates[condition] = UnlockCondition.State.JustUnlocked;

            if (!string.IsNullOrEmpty(condition.SteamAchievementID))
                SteamAchievementManager.UnlockAchievement(condition.SteamAchievementID);

            // Then resubmits the achievement ID of every other condition whose own IsUnlocked()
            // returns true, so one Unlock call can send several achievement requests.
            foreach (var c in AllUnlockConditions.List)
            {
                if (c == condition) continue;
                if (!c.IsUnlocked()) continue;
                if (!string.IsNullOrEmpty(c.SteamAchievementID))
                    SteamAchievementManager.UnlockAchievement(c.SteamAchievementID);
            }
        }        

        public void SetUnlockConditionPreviouslyUnlocked(UnlockCondition condition)
        {
            // Changes only the label. The condition is not added to the unlocked set, so
            // IsUnlocked, the saved string and the ratio are unaffected.
            UnlockConditionStates[condition] = UnlockCondition.State.PreviouslyUnlocked;
        }

        public UnlockCondition.State GetUnlockConditionState(UnlockCondition condition)
        {
            // Conditions with no recorded label report Locked.
            return UnlockConditionStates.ContainsKey(condition) ? 
                UnlockConditionStates[condition] : UnlockCondition.State.Locked;
        }

        public bool IsUnlocked(UnlockCondition condition)
        {
            return UnlockConditionsUnlocked.Contains(condition);
        }

        public string GetUnlocksCompleteString()
        {
            List<string> unlockList = new List<string>();
            // Name order follows HashSet enumeration and is not fixed; the parsing constructor
            // does not depend on it.
            foreach (var cond in UnlockConditionsUnlocked)
            {
                unlockList.Add(cond.name);
            }
            return string.Join(",", unlockList);
        }

        public float GetCompletedRatio()
        {
            int totalUnlockConditions = 0;
            int unlocked = 0;
            foreach (var cUnlock in AllUnlockConditions.List)
            {
                // Only UnlockCondition entries count toward either total; for example, 3 unlocked
                // of 8 gives 0.375. With no such entries, the float division 0/0 yields NaN.
                if (cUnlock is UnlockCondition uCondition)
                {
                    totalUnlockConditions += 1;
                    if (IsUnlocked(uCondition))
                        unlocked += 1;
                }
            }
            return (float)unlocked / (float)totalUnlockConditions;
        }

        public string GetCompletedPercentageString()
        {
            var ratio = GetCompletedRatio();
            // A fixed en-US culture without user overrides makes the output independent of the
            // player's regional settings. With one decimal digit, 0.375 formats as 37.5 with a
            // percent sign.
            var format = new CultureInfo("en-US", false).NumberFormat;
            format.PercentDecimalDigits = 1;
            return ratio.ToString("P", format);
        }
    }
}
