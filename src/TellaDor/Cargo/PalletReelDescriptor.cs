/*
 * Pallet descriptor component for a reel pallet, returning its prefab and TM placeholder names
 * from shared constants.
 */
using UnityEngine;
using static TellaDor.ApplicationConstants;

namespace TellaDor.Cargo
{
	[DisallowMultipleComponent]
	public class PalletReelDescriptor : BasePalletDescriptor
	{
		public override string PrefabName => PALLET_REEL_NAME;
		public override string TMPlaceholderName => PALLET_REEL_NAME_TM;
	}
}
