/*
 * Pallet descriptor for wrapped normal-weight merged packages; prefab name is a constant, TM
 * placeholder a literal string.
 */
using UnityEngine;
using static TellaDor.ApplicationConstants;

namespace TellaDor.Cargo
{
	[DisallowMultipleComponent]
	public class PalletPackagesMergedNormalWrappedDescriptor : BasePalletDescriptor
	{
		public override string PrefabName => PALLET_NORMAL_MERGEDBOXES_WRAPPED_NAME;
		/// <summary>
		/// The same literal is returned by PalletPackagesMergedNormalDescriptor, so both resolve to
		/// one placeholder.
		/// </summary>
		public override string TMPlaceholderName => "Pallet Of Packages (Merged) (Normal Weight)_TM";
	}
}
