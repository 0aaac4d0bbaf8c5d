/*
 * Pallet descriptor component for the 8-packages pallet, returning its prefab and TM placeholder
 * names from shared constants.
 */
using UnityEngine;
using static TellaDor.ApplicationConstants;

namespace TellaDor.Cargo
{
	[DisallowMultipleComponent]
	public class Pallet8PackagesDescriptor : BasePalletDescriptor
	{
		public override string PrefabName => PALLET_SPLIT_8BOXES_NAME;
		public override string TMPlaceholderName => PALLET_SPLIT_8BOXES_NAME_TM;
	}
}
