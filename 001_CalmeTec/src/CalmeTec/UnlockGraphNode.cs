/*
 * A node in an unlock graph, whose edges are stored backward in UnlockedBy and rebuilt forward
 * into _Unlocks on first use. A node counts as unlocked when its own completion condition is met.
 * It also counts as unlocked when all parents' completion conditions and all its additional
 * conditions are met. UpdateGraphState walks nodes in depth order to refresh per-node animation
 * flags. ScheduleUnlockAnimations then queues completion and became-unlocked animations, which
 * subclasses play.
 */
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace CalmeTec
{
	public abstract class UnlockGraphNode : MonoBehaviour
	{
		[SerializeField]
		[ReorderableList]
		public List<UnlockGraphNode> UnlockedBy;

		[SerializeField]
		[ReorderableList]
		public List<UnlockConditionBase> _AdditionalUnlockConditions;

		[SerializeField]
		[FormerlySerializedAs("UnlockOnLevelWin")]
		[FormerlySerializedAs("_UnlockOnLevelWin")]
		public UnlockCondition _UnlockOnComplete;

		private LazyInitComponentInParentIncludeInactive<UnlockGraph> _Graph;

		private List<UnlockGraphNode> _Unlocks;

		/// <summary>
		/// Union of the additional conditions and every parent's completion condition, built fresh
		/// on each read.
		/// </summary>
		private List<UnlockConditionBase> AllUnlockConditions
		{
			get
			{
				List<UnlockConditionBase> list = new List<UnlockConditionBase>();
				list.AddRange(_AdditionalUnlockConditions);
				foreach (UnlockGraphNode item in UnlockedBy)
				{
					list.Add(item._UnlockOnComplete);
				}
				return list;
			}
		}

		public UnlockCondition.State UnlockOnCompleteState
		{
			get
			{
				if (!(_UnlockOnComplete != null))
				{
					return UnlockCondition.State.Locked;
				}
				return UnlockManager.GetUnlockConditionState(_UnlockOnComplete);
			}
		}

		private UnlockGraph Graph => _Graph.Get(this);

		protected List<UnlockGraphNode> Unlocks
		{
			get
			{
				// Forward links are built for the whole graph at once, so any node's Unlocks
				// already lists children declared on other nodes.
				EnsureInitialized(Graph);
				if (_Unlocks == null)
				{
					_Unlocks = new List<UnlockGraphNode>();
				}
				return _Unlocks;
			}
		}

		public bool HasBecomeUnlockedAnimationPlayed { get; protected set; }

		public virtual bool HideByDefault => false;

		public bool HasBecomeVisibleAnimationPlayed { get; protected set; }

		public static void UpdateGraphState(IEnumerable<UnlockGraphNode> nodes)
		{
			bool anyChanged = true;
			// Repeats full passes until no node reports a change, and sorting by depth updates
			// parents before children. With the base UpdateState, which returns false, one pass
			// ends the loop.
			while (anyChanged)
			{
				anyChanged = false;
				foreach (UnlockGraphNode item in nodes.OrderBy((UnlockGraphNode node) => node.DepthInGraph))
				{
					anyChanged = item.UpdateState() || anyChanged;
				}
			}
		}

		private static void EnsureInitialized(UnlockGraph graph)
		{
			if (graph.ForwardConnectionsInitialized)
			{
				return;
			}
			// Includes inactive nodes, so hidden nodes still appear in their parents' forward
			// lists.
			UnlockGraphNode[] componentsInChildren = graph.GetComponentsInChildren<UnlockGraphNode>(includeInactive: true);
			foreach (UnlockGraphNode unlockGraphNode in componentsInChildren)
			{
				if (unlockGraphNode._Unlocks == null)
				{
					unlockGraphNode._Unlocks = new List<UnlockGraphNode>();
				}
				if (unlockGraphNode.UnlockedBy == null)
				{
					continue;
				}
				foreach (UnlockGraphNode item in unlockGraphNode.UnlockedBy)
				{
					if (item._Unlocks == null)
					{
						item._Unlocks = new List<UnlockGraphNode>();
					}
					item._Unlocks.Add(unlockGraphNode);
				}
			}
			graph.ForwardConnectionsInitialized = true;
		}

		/// <summary>
		/// Clearing every list and the flag makes the next Unlocks access rebuild the lists from
		/// UnlockedBy.
		/// </summary>
		private static void DeinitGraphForwardConnections(UnlockGraph graph)
		{
			UnlockGraphNode[] componentsInChildren = graph.GetComponentsInChildren<UnlockGraphNode>(includeInactive: true);
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				componentsInChildren[i]._Unlocks = null;
			}
			graph.ForwardConnectionsInitialized = false;
		}

		private bool IsJustUnlocked
		{
			get
			{
				// A node already completed is not newly unlocked; otherwise any parent whose
				// completion is in the JustUnlocked state makes it so.
				if (_UnlockOnComplete != null && _UnlockOnComplete.IsUnlocked())
				{
					return false;
				}
				if (UnlockedBy != null)
				{
					foreach (UnlockGraphNode item in UnlockedBy)
					{
						if (item._UnlockOnComplete != null && UnlockManager.GetUnlockConditionState(item._UnlockOnComplete) == UnlockCondition.State.JustUnlocked)
						{
							return true;
						}
					}
				}
				return false;
			}
		}

		public bool IsUnlocked
		{
			get
			{
				// Completing the node itself overrides parent and additional conditions, and
				// parents without a completion condition impose nothing.
				if (_UnlockOnComplete != null && _UnlockOnComplete.IsUnlocked())
				{
					return true;
				}
				if (UnlockedBy != null)
				{
					foreach (UnlockGraphNode item in UnlockedBy)
					{
						if (item._UnlockOnComplete != null && !item._UnlockOnComplete.IsUnlocked())
						{
							return false;
						}
					}
				}
				if (_AdditionalUnlockConditions != null)
				{
					foreach (UnlockConditionBase additionalUnlockCondition in _AdditionalUnlockConditions)
					{
						if (!additionalUnlockCondition.IsUnlocked())
						{
							return false;
						}
					}
				}
				return true;
			}
		}

		public int DepthInGraph
		{
			get
			{
				int maxParentDepth = -1;
				// Longest path from a root: a root has depth 0, and a node whose parents have
				// depths 0 and 2 gets depth 3.
				foreach (UnlockGraphNode item in UnlockedBy)
				{
					int depthInGraph = item.DepthInGraph;
					if (depthInGraph > maxParentDepth)
					{
						maxParentDepth = depthInGraph;
					}
				}
				return maxParentDepth + 1;
			}
		}

		protected abstract void ScheduleCompleteAnimation(bool unlockedForFirstTime);

		protected abstract void ScheduleBecameUnlockedAnimation();

		public virtual bool UpdateState()
		{
			// An unlock caused by a parent that just completed counts as not yet animated, so
			// ScheduleUnlockAnimations can play it.
			HasBecomeUnlockedAnimationPlayed = IsUnlocked && !IsJustUnlocked;
			if (!HasBecomeVisibleAnimationPlayed)
			{
				// Once true it stays true; a node hidden by default becomes visible only when its
				// unlock counts as already animated.
				HasBecomeVisibleAnimationPlayed = HasBecomeUnlockedAnimationPlayed || !HideByDefault;
			}
			return false;
		}

		public void ScheduleUnlockAnimations()
		{
			if (_UnlockOnComplete != null && (UnlockOnCompleteState == UnlockCondition.State.JustUnlocked || UnlockOnCompleteState == UnlockCondition.State.ReUnlocked))
			{
				// Read before the state is marked previously unlocked below, so JustUnlocked can
				// be told apart from ReUnlocked.
				bool unlockedForFirstTime = UnlockOnCompleteState == UnlockCondition.State.JustUnlocked;
				UnlockManager.SetUnlockConditionPreviouslyUnlocked(_UnlockOnComplete);
				ScheduleCompleteAnimation(unlockedForFirstTime);
				// Children that are unlocked but whose unlock is not yet animated get their
				// animation queued here.
				foreach (UnlockGraphNode unlock in Unlocks)
				{
					if (unlock.IsUnlocked && !unlock.HasBecomeUnlockedAnimationPlayed)
					{
						unlock.ScheduleBecameUnlockedAnimation();
					}
				}
			}
		}

		public void AddUnlockedBy(UnlockGraphNode node)
		{
			if (UnlockedBy == null)
			{
				UnlockedBy = new List<UnlockGraphNode>();
			}
			UnlockedBy.Add(node);
			// Keeps forward links consistent: if they are already built, the parent learns of the
			// new child now; otherwise the later build reads it from UnlockedBy.
			if (Graph.ForwardConnectionsInitialized)
			{
				node.Unlocks.Add(this);
			}
		}
	}
}
