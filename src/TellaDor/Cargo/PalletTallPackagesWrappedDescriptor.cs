/*
 * Pallet descriptor for wrapped tall packages; the prefab name comes from a constant while the TM
 * placeholder is a literal.
 */
using UnityEngine;
using static TellaDor.ApplicationConstants;

namespace TellaDor.Cargo
{
	[DisallowMultipleComponent]
	public class PalletTallPackagesWrappedDescriptor : BasePalletDescriptor
	{
		public override string PrefabName => PALLET_TALL_WRAPPED_NAME;
		/// <summary>
		/// This literal is identical to the one PalletTallPackagesDescriptor returns, so both share
		/// one placeholder.
		/// </summary>
		public override string TMPlaceholderName => "Pallet Of Packages Tall (Merged) (Heavy Weight) Wrapped_TM";
	}
}
