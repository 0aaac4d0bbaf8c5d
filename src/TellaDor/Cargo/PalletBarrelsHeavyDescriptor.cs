/*
 * Pallet descriptor component for heavy barrels, returning its prefab and TM placeholder names
 * from shared application constants.
 */
using UnityEngine;
using static TellaDor.ApplicationConstants;

namespace TellaDor.Cargo
{
	[DisallowMultipleComponent]
	public class PalletBarrelsHeavyDescriptor : BasePalletDescriptor
	{
		public override string PrefabName => PALLET_HEAVY_BARRELS_NAME;
		public override string TMPlaceholderName => PALLET_HEAVY_BARRELS_NAME_TM;
	}
}
