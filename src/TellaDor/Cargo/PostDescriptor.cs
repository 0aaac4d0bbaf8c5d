/*
 * Descriptor component for a post object, returning its prefab and TM placeholder names from
 * shared application constants, not a pallet.
 */
using Tellador.DynamicObject.Descriptors;
using UnityEngine;
using static TellaDor.ApplicationConstants;

namespace TellaDor.Cargo
{
	[DisallowMultipleComponent]
	public class PostDescriptor : BaseDynamicObjectDescriptor
	{
		public override string PrefabName => POSTAGX_NAME;
		public override string TMPlaceholderName => POSTAGX_NAME_TM;
	}
}
