/*
 * Pallet descriptor for heavy merged packages; the prefab name is a constant but the TM
 * placeholder is a literal string.
 */
using UnityEngine;
using static TellaDor.ApplicationConstants;

namespace TellaDor.Cargo
{
	[DisallowMultipleComponent]
	public class PalletPackagesMergedHeavyDescriptor : BasePalletDescriptor
	{
		public override string PrefabName => PALLET_HEAVY_MERGEDBOXES_NAME;
		/// <summary>
		/// The same literal is returned by PalletPackagesMergedHeavyWrappedDescriptor, so both
		/// resolve to one placeholder.
		/// </summary>
		public override string TMPlaceholderName => "Pallet Of Packages (Merged) (Heavy Weight)_TM";
	}
}
