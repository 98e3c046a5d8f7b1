/*
 * Root of a node graph, flagging whether its nodes' forward links are built.
 */
using UnityEngine;

namespace CalmeTec
{
	public class UnlockGraph : MonoBehaviour
	{
		[System.NonSerialized]
		public bool ForwardConnectionsInitialized;
	}
}
