/*
 * Pallet descriptor component for wrapped water bottles, returning its prefab and TM placeholder
 * names from shared application constants.
 */
using UnityEngine;
using static TellaDor.ApplicationConstants;

namespace TellaDor.Cargo
{
	[DisallowMultipleComponent]
	public class PalletWaterBottlesWrappedDescriptor : BasePalletDescriptor
	{
		public override string PrefabName => PALLET_WATER_BOTTLES_WRAPPED_NAME;
		public override string TMPlaceholderName => PALLET_WATER_BOTTLES_WRAPPED_NAME_TM;
	}
}
