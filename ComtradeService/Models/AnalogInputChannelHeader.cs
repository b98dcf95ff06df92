using System;

namespace ComtradeService.Models
{
    /// <summary>
    /// Rappresenta il canale analogico del file con informazioni per il campionamento
    /// </summary>
    public class AnalogInputChannelHeader
    {
        /// <summary>
        /// Indice del canale
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Nome del canale
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Nome della fase
        /// </summary>
        public string PhaseName { get; set; }

        /// <summary>
        /// Nome della componente di circuito (Bus, linea, ecc...)
        /// </summary>
        public string CircuitComponentName { get; set; }

        /// <summary>
        /// Unità di misura
        /// </summary>
        public string Unit { get; set; }
                
        /// <summary>
        /// Moltiplicatore da applicare ai dati dopo la quantizzazione
        /// </summary>
        public double Multiplier { get; set; }

        /// <summary>
        /// Off set da applicare ai dati dopo la quantizzazione
        /// </summary>
        public double Offset { get; set; }

        /// <summary>
        /// Ritardo nel campionamento
        /// </summary>
        public double TimeSkew { get; set; }

        /// <summary>
        /// Limite del set minimo
        /// </summary>
        public int LowerLimitValue { get; set; }

        /// <summary>
        /// Limite del set massimo
        /// </summary>
        public int UpperLimitValue { get; set; }

        /// <summary>
        /// Fattore primario
        /// </summary>
        public double PrimaryFactor { get; set; }

        /// <summary>
        /// Fattore secondario
        /// </summary>
        public double SecondaryFactor { get; set; }

        /// <summary>
        /// Identificativo del tipo di fattore di scala
        /// </summary>
        public ScalingFactorIdentifierType ScalingFactorIdentifier { get; set; }
    }
}
