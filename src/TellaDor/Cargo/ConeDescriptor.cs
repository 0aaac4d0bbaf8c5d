/*
 * Descriptor component for a cone object that returns its prefab and TM placeholder names from
 * shared application constants.
 */
using Tellador.DynamicObject.Descriptors;
using UnityEngine;
using static TellaDor.ApplicationConstants;

namespace TellaDor.Cargo
{
	[DisallowMultipleComponent]
	public class ConeDescriptor : BaseDynamicObjectDescriptor
	{
		public override string PrefabName => CONEAGX_NAME;
		public override string TMPlaceholderName => CONEAGX_NAME_TM;
	}
}
