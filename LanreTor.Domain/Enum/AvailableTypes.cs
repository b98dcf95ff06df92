namespace LanreTor.Domain.Enum
{
    using LanreTor.Useful.Enum;

    /// <summary>
    /// Available types to download.
    /// </summary>
    public enum AvailableTypes
    {
        /// <summary>
        /// Value for Fault
        /// </summary>
        [StringValue("fault")]
        Fault = 0,
        /// <summary>
        /// Value for Disturbance
        /// </summary>
        [StringValue("disturbance")]
        Disturbance = 1,
        /// <summary>
        /// Value for TravelingWave
        /// </summary>
        [StringValue("traveling_wave")]
        TravelingWave1 = 2,
        /// <summary>
        /// Value for SteadyState
        /// </summary>
        [StringValue("steadystate")]
        SteadyState = 3,
        /// <summary>
        /// Value for SequenceOfEvents
        /// </summary>
        [StringValue("soe")]
        SequenceOfEvents = 4,
        /// <summary>
        /// Value for DisturbanceContinuous
        /// </summary>
        [StringValue("continuous")]
        DisturbanceContinuous = 5,
        /// <summary>
        /// Value for Plt
        /// </summary>
        [StringValue("plt")]
        Plt = 6,
        /// <summary>
        /// Value for Pst
        /// </summary>
        [StringValue("pst")]
        Pst = 7,
        /// <summary>
        /// Value for Avgs
        /// </summary>
        [StringValue("avgs")]
        Avgs = 8,

        /// <summary>
        /// Value for Oharmp01
        /// </summary>
        [StringValue("oharmp01")]
        Oharmp01 = 9,
        /// <summary>
        /// Value for Oharmp10
        /// </summary>
        [StringValue("oharmp10")]
        Oharmp10 = 10,
        /// <summary>
        /// Value for Oharmp50
        /// </summary>
        [StringValue("oharmp50")]
        Oharmp50 = 11,
        /// <summary>
        /// Value for Oharmp90
        /// </summary>
        [StringValue("oharmp90")]
        Oharmp90 = 12,
        /// <summary>
        /// Value for Oharmp95
        /// </summary>
        [StringValue("oharmp95")]
        Oharmp95 = 13,
        /// <summary>
        /// Value for Oharmp99
        /// </summary>
        [StringValue("oharmp99")]
        Oharmp99 = 14,

        /// <summary>
        /// Value for Eharmp01
        /// </summary>
        [StringValue("eharmp01")]
        Eharmp01 = 15,
        /// <summary>
        /// Value for Eharmp10
        /// </summary>
        [StringValue("eharmp10")]
        Eharmp10 = 16,
        /// <summary>
        /// Value for Eharmp50
        /// </summary>
        [StringValue("eharmp50")]
        Eharmp50 = 17,
        /// <summary>
        /// Value for Eharmp90
        /// </summary>
        [StringValue("eharmp90")]
        Eharmp90 = 18,
        /// <summary>
        /// Value for Eharmp95
        /// </summary>
        [StringValue("eharmp95")]
        Eharmp95 = 19,
        /// <summary>
        /// Value for Eharmp99
        /// </summary>
        [StringValue("eharmp99")]
        Eharmp99 = 20,

        /// <summary>
        /// Value for WaveForm
        /// </summary>
        [StringValue("waveform")]
        WaveForm = 21,
        /// <summary>
        /// Value for Syncrophasors
        /// </summary>
        [StringValue("syncrophasors")]
        Syncrophasors = 22,
        /// <summary>
        /// Value for TravelingWave
        /// </summary>
        [StringValue("tw")]
        TravelingWave2 = 23,
        /// <summary>
        /// Value for FaultContinuous
        /// </summary>
        [StringValue("faultcontinuous")]
        FaultContinuous = 24
    }
}
