namespace WelreNix.Util
{
    #region WelreNix.Util.Enum.Enums
    /// <summary>
    /// Indica el tipo de evento reportado.
    /// </summary>
    public enum DRManagerResult
    {
        /// <summary>
        /// OK
        /// </summary>
        RESULT_OK = 0,

        /// <summary>
        /// Generic error or not defined
        /// </summary>
        RESULT_NOK = 1,

        /// <summary>
        /// Not find SourceTWRecordPath
        /// </summary>
        RESULT_NOT_FIND_SOURCE_TW_RECORD_PATH = 2,

        /// <summary>
        /// Not find TargetTWRecordPath
        /// </summary>
        RESULT_NOT_FIND_TARGET_TW_RECORD_PATH = 3,

        /// <summary>
        /// Not find TargetTWRecordIdInDB
        /// </summary>
        RESULT_NOT_FIND_TARGET_TW_RECORD_IN_DB = 4,

        /// <summary>
        /// Not find WaveformRecordId
        /// </summary>
        RESULT_NOT_FIND_WAVEFORM_RECORD = 5,

        /// <summary>
        /// NOT_FIND_POWER_LINE
        /// </summary>
        RESULT_NOT_FIND_POWER_LINE = 6
    }
    public enum SourceOfEstimationType
    {
        /// <summary>
        /// ImpedanceFaultLocationResult
        /// </summary>
        ImpedanceFaultLocationResult,

        /// <summary>
        /// ManualTimestampingIdentification
        /// </summary>
        ManualTimestampingIdentification,

        /// <summary>
        /// VisualInspection
        /// </summary>
        VisualInspection,

        /// <summary>
        /// Other
        /// </summary>
        Other
    }
    #endregion WelreNix.Util.Enum.Enums
}
