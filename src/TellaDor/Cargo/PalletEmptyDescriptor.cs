/*
 * Pallet descriptor component for an empty pallet, returning its prefab and TM placeholder names
 * from shared constants.
 */
using UnityEngine;
using static TellaDor.ApplicationConstants;

namespace TellaDor.Cargo
{
	[DisallowMultipleComponent]
	public class PalletEmptyDescriptor : BasePalletDescriptor
	{
		public override string PrefabName => PALLETAGX_NAME;
		public override string TMPlaceholderName => PALLETAGX_NAME_TM;
	}
}
