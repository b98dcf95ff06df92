/*
 * A fault location algorithm as stored: its name ("Advanced", "Basic" or "Timestamp") and
 * coefficients. TranslatedName is the name in the user's language, from WelreNix.Util's texts.
 */
using WelreNix.Util.Properties;

namespace LanreTor.Domain.Model
{
    public class FaultLocationAlgorithm
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public double TravelingWaveCoefficient { get; set; }
        public double WaveFormCoefficient { get; set; }

        public string TranslatedName => Resources.ResourceManager.GetString(Name, Resources.Culture) ?? Name;
    }
}
