/*
 * Describes one digital input channel: its index, name, phase, line name and normal state.
 */
namespace ComtradeService.Models
{
    public class DigitalInputChannelHeader
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string PhaseName { get; set; }
        public string PowerTransmissionLineName { get; set; }
        public NormalStateType NormalState { get; set; }
    }
}
