/*
 * Alarm kinds as an internal enum. Each member has an explicit number from 0 to 16 with no gaps,
 * and a StringValue label that holds its readable text.
 */
namespace LanreTor.Domain.Enum
{
    using LanreTor.Useful.Enum;

    /// <summary>
    /// The numbers are set explicitly, so reordering members keeps each value the same. Renumbering
    /// a member would change which member an existing integer maps to.
    /// </summary>
    internal enum AlarmNames
    {
        [StringValue("Internal failure")]
        InternalFailure = 0,
        [StringValue("Equipment not ready")]
        EquipmentNotReady = 1,
        [StringValue("Primary power not found")]
        PrimaryPowerNotFound = 2,
        [StringValue("High temperature")]
        HighTemperature = 3,
        [StringValue("Cooler fail")]
        CoolerFail = 4,
        [StringValue("Equipment not sync")]
        EquipmentNotSync = 5,
        /// <summary>
        /// Members 6 to 10 are the low-memory alarms, one for each kind of record named in its
        /// label.
        /// </summary>
        [StringValue("Low memory - fault")]
        LowMemoryFault = 6,
        [StringValue("Low memory - disturbance")]
        LowMemoryDisturbance = 7,
        [StringValue("Low memory - continuous")]
        LowMemoryContinuous = 8,
        [StringValue("Low memory - Soe")]
        LowMemorySoe = 9,
        [StringValue("Low memory - Tw")]
        LowMemoryTw = 10,
        [StringValue("Slot or enlace problem")]
        SlotOrEnlaceProblem = 11,
        [StringValue("Class C Chain OK")]
        ClassCchain = 12,
        [StringValue("Communication error")]
        CommunicationError = 13,
        [StringValue("No records in period")]
        NoRecordsInPeriod = 14,
        [StringValue("Too many records in period")]
        TooManyRecordsInPeriod = 15,
        [StringValue("Lost TW link")]
        LostTWlink = 16
    }
}
