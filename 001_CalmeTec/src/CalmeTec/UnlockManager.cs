/*
 * Gives the whole scene one access point for unlock conditions. Static methods find the single
 * UnlockManager component and, on first use in play mode, build a name-to-condition lookup from
 * its serialized list. They then forward each query or change to the UnlockManagerState held in
 * CurrentState. A state can be saved as a comma-separated string, parsed back into a separate
 * state, and installed with SetCurrentState, while ClearUnlocked installs an empty one.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CalmeTec
{
    [ExecuteAlways, DisallowMultipleComponent]
    public class UnlockManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned only by the first component that runs InitThis in play mode; later components
        /// leave it unchanged.
        /// </summary>
        public static UnlockManager Instance;
        [HideInInspector, SerializeField] private UnlockConditionList AllUnlockConditions;
        private Dictionary<string, UnlockCondition> AllUnlockConditionsByName;
        private UnlockManagerState CurrentState;

        /// <summary>
        /// Lets static calls work when they run before this component's Awake by finding a loaded
        /// component and initializing it. If no component exists, it only logs an error, so
        /// Instance remains null for the caller.
        /// </summary>
        private static void InitIfNeeded()
        {
            if (Instance != null) 
                return;

            var loadedInstance = FindObjectOfType<UnlockManager>();
            if (loadedInstance == null)
            {
                Debug.LogError("Trying to use UnlockManager before it's been loaded");
                return;
            }

            loadedInstance.InitThis();
        }

        private void InitThis()
        {
            // The component also runs in the editor, but outside play mode nothing is set up and
            // Instance stays unassigned.
            if (!Application.IsPlaying(this))
                return;
            if (Instance != null) 
                return;
            
            Instance = this;
            AllUnlockConditionsByName = new Dictionary<string, UnlockCondition>();

            if (AllUnlockConditions == null)
            {
                Debug.LogError($"List of all unlock conditions has not been initialized.", this);
                return;
            }
            // Only entries that are UnlockCondition are indexed. On a duplicate name the first
            // entry wins and later ones are only logged.
            foreach (var condition in AllUnlockConditions.List.Where(u => u is UnlockCondition))
            {
                if (AllUnlockConditionsByName.ContainsKey(condition.name))
                Debug.LogError("Duplicate unlock condition name: " + condition.name, condition);
                else AllUnlockConditionsByName.Add(condition.name, condition as UnlockCondition);
            }

            // Starts with an empty state; saved progress can be applied afterwards through
            // ParseUnlocksCompleteString and SetCurrentState.
            CurrentState = new UnlockManagerState(AllUnlockConditions, AllUnlockConditionsByName);
        }

        private void Awake()
        {
            InitThis();
        }

        public static void Unlock(UnlockCondition condition)
        {
            InitIfNeeded();
            Instance.CurrentState.Unlock(condition);
        }

        public static UnlockCondition.State GetUnlockConditionState(UnlockCondition condition)
        {
            InitIfNeeded();
            return Instance.CurrentState.GetUnlockConditionState(condition);
        }

        public static void SetUnlockConditionPreviouslyUnlocked(UnlockCondition condition)
        {
            InitIfNeeded();
            Instance.CurrentState.SetUnlockConditionPreviouslyUnlocked(condition);
        }

        public static bool IsUnlocked(UnlockCondition condition)
        {
            InitIfNeeded();
            return Instance.CurrentState.IsUnlocked(condition);
        }

        public static string GetUnlocksCompleteString()
        {
            InitIfNeeded();
            return Instance.CurrentState.GetUnlocksCompleteString();
        }

        public static UnlockManagerState ParseUnlocksCompleteString(string unlocksString)
        {
            InitIfNeeded();
            // Builds a new state from the string without installing it; pass the result to
            // SetCurrentState to make it current.
            return new UnlockManagerState(Instance.AllUnlockConditions, Instance.AllUnlockConditionsByName, unlocksString);
        }

        public static void SetCurrentState(UnlockManagerState state)
        {
            InitIfNeeded();
            Instance.CurrentState = state;
        }

        public static void ClearUnlocked()
        {
            InitIfNeeded();
            // Replaces the state object rather than emptying it, so a state passed in earlier
            // through SetCurrentState keeps its contents.
            Instance.CurrentState = new UnlockManagerState(Instance.AllUnlockConditions, Instance.AllUnlockConditionsByName);
        }

        public static string GetCompletedPercentageString()
        {
            InitIfNeeded();
            return Instance.CurrentState.GetCompletedPercentageString();
        }
    }
}
