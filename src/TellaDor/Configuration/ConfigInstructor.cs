/*
 * Parses the instructor vehicle options once, at construction, from three strings and then exposes
 * them read-only. The vehicle name is stored as given. The transmission and billboard strings
 * become enum values, and those two are reachable only through an IConfigInstructor reference,
 * because they are explicit interface implementations.
 */
namespace TellaDor.Configuration
{
	#region Using Directives

	using System;

	#endregion

	/// <summary>
	/// Class managing the configurations related to the options
	/// of the installed instructor
	/// </summary>
	public class ConfigInstructor : IConfigInstructor
	{
		private string _productInstructorVehicle;
		private InstructorBillboard _productInstVehicleBillboard;
		private TransmissionType _productInstVehicleTransmission;

		public string ProductInstructorVehicle { get { return _productInstructorVehicle; } }
		InstructorBillboard IConfigInstructor.ProductInstVehicleBillboard { get { return _productInstVehicleBillboard; } }
		TransmissionType IConfigInstructor.ProductInstVehicleTransmission { get { return _productInstVehicleTransmission; } }

		public ConfigInstructor(string vehicle, string transmissionType, string billboard)
		{
			this._productInstructorVehicle = vehicle;
			// Enum.Parse is case-sensitive here, accepts enum names or numeric strings, and throws
			// for null or unknown names; any parsed value other than MANUAL is stored as
			// AUTOMATIC.
			if ((TransmissionType)Enum.Parse(typeof(TransmissionType), transmissionType) == TransmissionType.MANUAL)
			{
				this._productInstVehicleTransmission = TransmissionType.MANUAL;
			}
			else
			{
				this._productInstVehicleTransmission = TransmissionType.AUTOMATIC;
			}

			// The billboard string is parsed again for each comparison; a valid name other than
			// ST, SC or SENAT ends up as NONE, while an invalid one throws instead.
			if ((InstructorBillboard)Enum.Parse(typeof(InstructorBillboard), billboard) == InstructorBillboard.ST)
			{
				this._productInstVehicleBillboard = InstructorBillboard.ST;
			}
			else if ((InstructorBillboard)Enum.Parse(typeof(InstructorBillboard), billboard) == InstructorBillboard.SC)
			{
				this._productInstVehicleBillboard = InstructorBillboard.SC;
			}
			else if ((InstructorBillboard)Enum.Parse(typeof(InstructorBillboard), billboard) == InstructorBillboard.SENAT)
			{
				this._productInstVehicleBillboard = InstructorBillboard.SENAT;
			}
			else
			{
				this._productInstVehicleBillboard = InstructorBillboard.NONE;
			}
		}

	}
}
