/*
 * Shared declarations for the telemetry client: a callback type that receives an SCSTelemetry
 * object together with a newTimestamp flag, and enums that give the integer codes for game, aux
 * level, shifter type, offence and job market their names.
 */
using SCSSdkClient.Object;

namespace SCSSdkClient
{
    public delegate void TelemetryData(SCSTelemetry data, bool newTimestamp);

    /// <summary>
    /// Each member has an explicit value, so casting a raw integer gives the matching member, and a
    /// number outside the list casts to an unnamed value.
    /// </summary>
    public enum SCSGame
    {
        Unknown = 0,
        Ets2 = 1,
        Ats = 2
    }

    public enum AuxLevel
    {
        Off = 0,
        Dimmed = 1,
        Full = 2
    }

    public enum ShifterType
    {
        Unknown = 0,
        Arcade = 1,
        Automatic = 2,
        Manual = 3,
        HShifter = 4,
    }

    public enum Offence
    {
        NoValue = 0,
        Crash = 1,
        Avoid_sleeping = 2,
        Wrong_way = 3,
        Speeding_camera = 4,
        No_lights = 5,
        Red_signal = 6,
        Avoid_weighing = 7,
        Speeding = 8,
        Illegal_trailer = 9,
        Avoid_Inspection = 10,
        Illegal_Border_Crossing = 11,
        Hard_Shoulder_Violation = 12,
        Damaged_Vehicle_Usage = 13,
        Illegal_Trailer_Weigh_Station = 14,
        Generic = 15
    }

    public enum JobMarket
    {
        NoValue = 0,
        cargo_market = 1,
        quick_job = 2,
        freight_market = 3,
        external_contracts = 4,
        external_market = 5
    }
}
