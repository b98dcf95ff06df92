/*
 * Collects power transmission line groups; creating a group does not add it, and only
 * AddPowerTransmissionLineGroup does.
 */
using System.Collections.Generic;

namespace ComtradeService.Models
{
    public class Information
    {
        public List<PowerTransmissionLineGroup> PowerTransmissionLineGroups = new List<PowerTransmissionLineGroup>();

        public PowerTransmissionLineGroup CreatePowerTransmissionLineGroup(string name, int numberOfMeasuresGroups)
        {
            // The group starts with an empty MeasureGroups dictionary.
            return new PowerTransmissionLineGroup()
            {
                Name = name,
                NumberOfMeasuresGroups = numberOfMeasuresGroups,
                MeasureGroups = new Dictionary<string, int[]>()
            };
        }

        public void AddPowerTransmissionLineGroup(PowerTransmissionLineGroup powerTransmissionLineGroup)
        {
            // There is no check for repeats, so a group or a name may appear twice.
            PowerTransmissionLineGroups.Add(powerTransmissionLineGroup);
        }
    }
}
