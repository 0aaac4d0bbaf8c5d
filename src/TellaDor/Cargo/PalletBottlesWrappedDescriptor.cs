/*
 * Pallet descriptor component for wrapped bottles, returning its prefab and TM placeholder names
 * from shared application constants.
 */
using UnityEngine;
using static TellaDor.ApplicationConstants;

namespace TellaDor.Cargo
{
	[DisallowMultipleComponent]
	public class PalletBottlesWrappedDescriptor : BasePalletDescriptor
	{
		public override string PrefabName => PALLET_BOTTLES_WRAPPED_NAME;
		public override string TMPlaceholderName => PALLET_BOTTLES_WRAPPED_NAME_TM;
	}
}
