/*
 * What a traveling wave record shows of its located faults on one power line: the distances, the
 * method's name and notes such as a detected switch-on.
 */
using System.Collections.Generic;

namespace LanreTor.Domain.Model
{
    public class FaultLocationResult
    {
        public List<double> Distance { get; set; }
        public string Method { get; set; }
        public Powerline TransmissionLine { get; set; }
        public string Information { get; set; }

        public FaultLocationResult(List<double> distance, string method, Powerline line, string information)
        {
            Distance = distance;
            Method = method;
            TransmissionLine = line;
            Information = information;
        }
    }
}
