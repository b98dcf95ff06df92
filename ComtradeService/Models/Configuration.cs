namespace ComtradeService.Models
{
    using global::Timestamp;

    /// <summary>
    /// Representa as informações do arquivo de configuração (cfg).
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// Cabeçalhos dos canais Anlógicos.
        /// </summary>
        public AnalogInputChannelHeader[] AnalogInputChannelHeaders;

        /// <summary>
        /// Cabeçalhos dos canais Digitais.
        /// </summary>
        public DigitalInputChannelHeader[] DigitalInputChannelHeaders;

        /// <summary>
        /// Gets ou sets o nome da subestação.
        /// </summary>
        public string StationName { get; set; }

        /// <summary>
        /// Gets ou sets o nome do equipamento digital de registro.
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Gets ou sets ano da revisão do padrão.
        /// </summary>
        public ComtradeRevisionYear RevisionYear { get; set; }

        /// <summary>
        /// Gets ou sets a quantidade total de canais.
        /// </summary>
        public int TotalInputChannels { get; set; }

        /// <summary>
        /// Gets ou sets a quantidade de canais analógicos.
        /// </summary>
        public int AnalogInputChannels { get; set; }

        /// <summary>
        /// Gets ou sets a quantidade de canais digitais.
        /// </summary>
        public int DigitalInputChannels { get; set; }

        /// <summary>
        /// Gets ou sets a frequência da rede.
        /// </summary>
        public double Frequency { get; set; }

        /// <summary>
        /// Gets ou sets a quantidade de taxas de amostragem.
        /// </summary>
        public int NumberOfSampleRates { get; set; }

        /// <summary>
        /// Gets ou sets a amostra final de cada taxa de amostragem.
        /// </summary>
        public int EndRate { get; set; }

        /// <summary>
        /// Gets ou sets a taxa de amostragem.
        /// </summary>
        public double SampleRate { get; set; }

        /// <summary>
        /// Gets ou sets a data de início do arquivo de dados.
        /// </summary>
        public NanoDateTime StartDate { get; set; }

        /// <summary>
        /// Gets ou sets a data do disparo do registro.
        /// </summary>
        public NanoDateTime TriggerDate { get; set; }

        /// <summary>
        /// Gets ou sets o multiplicador de timestamps da amostra.
        /// </summary>
        public double TimeMultiplier { get; set; }

        /// <summary>
        /// Gets ou sets o tipo da representação dos dados.
        /// </summary>
        public DataType DataType { get; set; }
    }
}
