/*
 * Pallet descriptor for normal-weight merged packages; the prefab name is a constant but the TM
 * placeholder is a literal.
 */
using UnityEngine;
using static TellaDor.ApplicationConstants;

namespace TellaDor.Cargo
{
	[DisallowMultipleComponent]
	public class PalletPackagesMergedNormalDescriptor : BasePalletDescriptor
	{
		public override string PrefabName => PALLET_NORMAL_MERGEDBOXES_NAME;
		/// <summary>
		/// The same literal is returned by PalletPackagesMergedNormalWrappedDescriptor, so both
		/// resolve to one placeholder.
		/// </summary>
		public override string TMPlaceholderName => "Pallet Of Packages (Merged) (Normal Weight)_TM";
	}
}
