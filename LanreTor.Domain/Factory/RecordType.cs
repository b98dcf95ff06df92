namespace LanreTor.Domain.Factory
{
    using WelreNix.Util;

    /// <summary>
    /// Record types of the search, by the index of the type list (Constants.RecordsItemSource);
    /// TriggerContinuous stands for the travelling-wave records and Synchrophasor for SOE, as
    /// Comtrade.GetQueryWhereType reads them.
    /// </summary>
    public enum RecordType
    {
        Fault = Constants.TYPE_FAULT,
        Disturbance = Constants.TYPE_DISTURBANCE,
        TriggerContinuous = Constants.TYPE_TRAVELING_WAVE,
        SteadyState = Constants.TYPE_STEADY_STATE,
        Synchrophasor = Constants.TYPE_SOE
    }
}
