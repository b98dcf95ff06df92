/*
 * The labels of the records history window; the window fills its grid itself.
 */
using WelreNix.Util.Properties;

namespace LanreTor.ViewModel
{
    /// <summary>
    /// Each property returns a text from Resources, looked up anew on every read; the class keeps
    /// no state of its own and asks for no services.
    /// </summary>
    public class RecordsHistoryViewModel : ControlViewModelBase
    {
        public string Title => Resources.Records_History;

        public string Name => Resources.Name;

        /// <summary>
        /// This is one of two trigger headings; an imported record stores both Trigger and
        /// TriggerUtc from the same text read from its file name.
        /// </summary>
        public string TriggerLocal => Resources.Trigger_Local;

        public string TriggerUTC => Resources.Trigger_UTC;

        public string Type => Resources.Type;

        public string Cause => Resources.Cause;

        public string Duration => Resources.Duration;

        public string Terminal => Resources.Terminal;

        public string DownloadDate => Resources.Download_Date;

        public string TransmissionLine => Resources.Transmission_Line;

        public string Distance => Resources.Distance;

        public string Method => Resources.Method;

        public string FaultInformation => Resources.FaultInformation;
    }
}
