namespace ComtradeService.Readers
{
    using System;
    using ComtradeService.Models;
    using ComtradeService.Exceptions;
    using System.Globalization;

    /// <summary>
    /// Classe leitora das informações de um arquivo comtrade.
    /// </summary>
    public class InformationFileReader : BaseTextFileReader
    {
        /// <summary>
        /// Delimitador dos campos do arquivo .inf.
        /// </summary>
        internal const char _FIELD_SEPARATOR = ',';

        /// <summary>
        /// Índice da linha contendo o contador da quantidade de linhas de transmissão.
        /// </summary>
        private const int _NUMBER_OF_POWER_TRANSMISSION_LINES_IDX = 0;

        /// <summary>
        /// Índice da linha contendo o nome da linha de transmissão.
        /// </summary>
        private const int _POWER_TRANSMISSION_LINE_NAME_IDX = 0;

        /// <summary>
        /// Índice da linha contendo o contador da quantidade de grupos de medida.
        /// </summary>
        private const int _NUMBER_OF_MEASURES_GROUPS_IDX = 1;

        /// <summary>
        /// Índice da linha contendo o índice de tensão nominal.
        /// </summary>
        private const int _VOLTAGE_NOMINAL_VALUE_IDX = 0;

        /// <summary>
        /// Índice da linha contendo o valor de corrente nominal.
        /// </summary>
        private const int _CURRENT_NOMINAL_VALUE_IDX = 1;

        /// <summary>
        /// Índice da linha contendo o valor de comprimento da linha de transmissão.
        /// </summary>
        private const int _POWER_TRANSMISSION_LINE_LENGTH_IDX = 2;
        
        /// <summary>
        /// Índice da linha contendo o indice de X0.
        /// </summary>
        private const int _X0_VALUE_IDX = 3;
        
        /// <summary>
        /// Índice da linha contendo o indice de R0.
        /// </summary>
        private const int _R0_VALUE_IDX = 4;
        
        /// <summary>
        /// Índice da linha contendo o indice de X1.
        /// </summary>
        private const int _X1_VALUE_IDX= 5;

        /// <summary>
        /// Índice da linha contendo o indice de R1.
        /// </summary>
        private const int _R1_VALUE_IDX = 6;

        /// <summary>
        /// Índice da linha contendo o nome do grupo de medida.
        /// </summary>
        private const int _MEASURE_GROUP_NAME_IDX = 0;

        /// <summary>
        /// Gets ou sets as informações do arquivo de informações carregado.
        /// </summary>
        public Information Inf { get; private set; }
        
        /// <summary>
        /// Construtor.
        /// </summary>
        /// <param name="inf">Informações do arquivo inf carregado.</param>
        public InformationFileReader(Information inf)
        {
            Inf = inf;
        }

        /// <summary>
        /// Carrega as informações do arquivo de informações.
        /// </summary>
        protected override void Populate()
        {
            LoadPowerTransmissionLineGroups();
        }

        /// <summary>
        /// Carrega os grupos de linha de transmissão.
        /// </summary>
        private void LoadPowerTransmissionLineGroups()
        {
            int row = 1;
            try
            {
                int numberOfPowerTransmissionLines = Convert.ToInt32(Lines[_NUMBER_OF_POWER_TRANSMISSION_LINES_IDX]);
                for (int ptlCounter = 0; ptlCounter < numberOfPowerTransmissionLines; ptlCounter++)
                {
                    string[] fields = Lines[row].Trim().Split(_FIELD_SEPARATOR);
                    string ptlName = fields[_POWER_TRANSMISSION_LINE_NAME_IDX].Trim();
                    int numberOfMeasureGroups = Convert.ToInt32(fields[_NUMBER_OF_MEASURES_GROUPS_IDX].Trim());
                    PowerTransmissionLineGroup powerTransmissionLineGroup = Inf.CreatePowerTransmissionLineGroup(ptlName, numberOfMeasureGroups);
                    row++; // next line

                    fields = Lines[row].Split(_FIELD_SEPARATOR);
                    powerTransmissionLineGroup.VoltageNominalValue = double.Parse(fields[_VOLTAGE_NOMINAL_VALUE_IDX], CultureInfo.InvariantCulture.NumberFormat);
                    powerTransmissionLineGroup.CurrentNominalValue = double.Parse(fields[_CURRENT_NOMINAL_VALUE_IDX], CultureInfo.InvariantCulture.NumberFormat);
                    powerTransmissionLineGroup.Length = double.Parse(fields[_POWER_TRANSMISSION_LINE_LENGTH_IDX], CultureInfo.InvariantCulture.NumberFormat);
                    powerTransmissionLineGroup.X0 = double.Parse(fields[_X0_VALUE_IDX], CultureInfo.InvariantCulture.NumberFormat);
                    powerTransmissionLineGroup.R0 = double.Parse(fields[_R0_VALUE_IDX], CultureInfo.InvariantCulture.NumberFormat);
                    powerTransmissionLineGroup.X1 = double.Parse(fields[_X1_VALUE_IDX], CultureInfo.InvariantCulture.NumberFormat);
                    powerTransmissionLineGroup.R1 = double.Parse(fields[_R1_VALUE_IDX], CultureInfo.InvariantCulture.NumberFormat);
                    row++;

                    for (int mgCounter = 0; mgCounter < numberOfMeasureGroups; mgCounter++)
                    {
                        fields = Lines[row].Trim().Split(_FIELD_SEPARATOR);
                        string measureGroupName = fields[_MEASURE_GROUP_NAME_IDX].Trim();
                        int[] dataFileChannelNumbers = new int[fields.Length - 1];
                        for (int dfCounter = 1; dfCounter < fields.Length; dfCounter++)
                        {
                            dataFileChannelNumbers[dfCounter - 1] = Convert.ToInt32(fields[dfCounter]);
                        }
                        powerTransmissionLineGroup.MeasureGroups.Add(measureGroupName, dataFileChannelNumbers);
                        row++;
                    }

                    Inf.AddPowerTransmissionLineGroup(powerTransmissionLineGroup);
                }
            }
            catch (IndexOutOfRangeException)
            {
                // problema ao percorrer o array
                throw new MalformedComtradeInformationException(row);
            }
        }

    }
}
