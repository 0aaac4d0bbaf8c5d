using UnityEngine;
using static TellaDor.ApplicationConstants;

namespace TellaDor.Cargo
{
	[DisallowMultipleComponent]
	public class PalletPackagesMergedNormalWrappedDescriptor : BasePalletDescriptor
	{
		/// <summary>
		/// This prefab name is the heavy wrapped constant, while the placeholder is the
		/// normal-weight one.
		/// </summary>
		public override string PrefabName => PALLET_NORMAL_MERGEDBOXES_WRAPPED_NAME;
		public override string TMPlaceholderName => "Pallet Of Packages (Merged) (Normal Weight)_TM";
	}
}
