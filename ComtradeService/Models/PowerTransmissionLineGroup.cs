/*
 * Mutable value type for one line group's settings; copying it copies the MeasureGroups reference,
 * so copies share one dictionary.
 */
namespace ComtradeService.Models
{
    using System.Collections.Generic;

    public struct PowerTransmissionLineGroup
    {
        public string Name { get; set; }
        /// <summary>
        /// Public field that stays null until assigned.
        /// </summary>
        public Dictionary<string, int[]> MeasureGroups;
        /// <summary>
        /// Set on its own; nothing keeps it equal to MeasureGroups.Count.
        /// </summary>
        public int NumberOfMeasuresGroups { get; set; }
        public double VoltageNominalValue { get; set; }
        public double CurrentNominalValue { get; set; }
        public double Length { get; set; }
        public double X0 { get; set; }
        public double R0 { get; set; }
        public double X1 { get; set; }
        public double R1 { get; set; }
    }
}
