/*
 * Abstract base for the pallet descriptor components, adding a cargo-moved notification mode field
 * that every pallet subclass inherits.
 */
using Tellador.DynamicObject.Descriptors;
using static TellaDor.ApplicationConstants;
using UnityEngine;

namespace TellaDor.Cargo
{
	[DisallowMultipleComponent]
	public abstract class BasePalletDescriptor : BaseDynamicObjectDescriptor
	{
		public CargoMovedNotificationMode CargoNotificationMode;
	}
}
