/*
 * Pallet descriptor component for normal barrels, returning its prefab and TM placeholder names
 * from shared application constants.
 */
using UnityEngine;
using static TellaDor.ApplicationConstants;

namespace TellaDor.Cargo
{
	[DisallowMultipleComponent]
	public class PalletBarrelsNormalDescriptor : BasePalletDescriptor
	{
		public override string PrefabName => PALLET_NORMAL_BARRELS_NAME;
		public override string TMPlaceholderName => PALLET_NORMAL_BARRELS_NAME_TM;
	}
}
