/*
 * Holds, as a Unity asset, the tile list, two separator strings, a rotation flag and a
 * key-to-corner-id list, and exposes each serialized field through a getter-only property.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace CalmeTec
{
	[CreateAssetMenu(fileName = "AutoTilePlanePrefabs")]
	public class AutoTilePlanePrefabConfig : ScriptableObject
	{
		public List<PlaneTileConfig> Tiles => _Tiles;
		public string CornerIdSeparator => _CornerIdSeparator;
		public string RandomizationIdSeparator => _RandomizationIdSeparator;
		public bool GenerateRotationsForAll => _GenerateRotationsForAll;
		public List<KeyToCornerId> Keys => _Keys;
		public string DefaultCornerId => _DefaultCornerId;

		[NaughtyAttributes.ReorderableListAttribute]
		[SerializeField]
		private List<PlaneTileConfig> _Tiles;

		/// <summary>
		/// These initializers only set the values for newly created assets. Existing assets keep
		/// their serialized values.
		/// </summary>
		[SerializeField]
		private string _CornerIdSeparator = "_";

		[SerializeField]
		private string _RandomizationIdSeparator = "-";

		/// <summary>
		/// Assets saved when this field was named _GenerateRotations still load their stored value
		/// into it.
		/// </summary>
		[FormerlySerializedAs("_GenerateRotations")]
		[SerializeField]
		private bool _GenerateRotationsForAll;

		[NaughtyAttributes.ReorderableListAttribute]
		[SerializeField]
		private List<KeyToCornerId> _Keys;
		[SerializeField]
		private string _DefaultCornerId = "";
	}
}
