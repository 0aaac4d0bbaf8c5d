/*
 * Pallet descriptor for tall packages; the prefab name comes from a constant while the TM
 * placeholder is a literal.
 */
using UnityEngine;
using static TellaDor.ApplicationConstants;

namespace TellaDor.Cargo
{
	[DisallowMultipleComponent]
	public class PalletTallPackagesDescriptor : BasePalletDescriptor
	{
		public override string PrefabName => PALLET_TALL_NAME;
		/// <summary>
		/// This literal is identical to the one PalletTallPackagesWrappedDescriptor returns.
		/// </summary>
		public override string TMPlaceholderName => "Pallet Of Packages Tall (Merged) (Heavy Weight) Wrapped_TM";
	}
}
