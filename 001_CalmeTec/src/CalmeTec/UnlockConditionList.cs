/*
 * Asset that only holds a serialized list of unlock conditions, readable and replaceable through
 * List.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CalmeTec
{
	public class UnlockConditionList : ScriptableObject
	{
		[SerializeField]
		private List<UnlockConditionBase> _List;

		public List<UnlockConditionBase> List
		{
			get
			{
				return _List;
			}
			set
			{
				_List = value;
			}
		}
	}
}
