/*
 * Pallet descriptor component for a tubes pallet, returning its prefab and TM placeholder names
 * from shared constants.
 */
using UnityEngine;
using static TellaDor.ApplicationConstants;

namespace TellaDor.Cargo
{
	[DisallowMultipleComponent]
	public class PalletTubesDescriptor : BasePalletDescriptor
	{
		public override string PrefabName => PALLET_TUBES_NAME;
		public override string TMPlaceholderName => PALLET_TUBES_NAME_TM;
	}
}
