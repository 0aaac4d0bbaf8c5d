/*
 * Enums of transmission and billboard options, and a read-only interface that exposes them with
 * the instructor vehicle string.
 */
namespace TellaDor.Configuration
{
    public enum TransmissionType { MANUAL, AUTOMATIC, SEMIAUTOMATIC }
    public enum InstructorBillboard { NONE, ST, SC, SENAT }

    // The installed instructor vehicle's options.
    public interface IConfigInstructor
    {
        string ProductInstructorVehicle { get; }
        InstructorBillboard ProductInstVehicleBillboard { get; }
        TransmissionType ProductInstVehicleTransmission { get; }
    }
}
