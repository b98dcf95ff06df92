namespace ComtradeService.Readers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using ComtradeService.Models;

    /// <summary>
    /// Leitor de arquivos ASCII de dados.
    /// </summary>
    public class AsciiDataFileReader : BaseDataFileReader
    {
        /// <summary>
        /// Índice do CHANNEL que contém o índica da amostra.
        /// </summary>
        private const int _SAMPLE_INDEX_FIELD = 0;

        /// <summary>
        /// Índice do CHANNEL que contém o timestamp da amostra.
        /// </summary>
        private const int _SAMPLE_TIMESTAMP_FIELD = 1;

        /// <summary>
        /// Primeiro índice dos CHANNELS contendo os valores dos canais analógicos.
        /// </summary>
        private const int _SAMPLE_START_CHANNELS_FIELD = 2;

        /// <summary>
        /// Valor digital de um canal analógico identificado como inválido.
        /// </summary>
        private const int _MISSING_ANALOG_INPUT_CHANNEL_VALUE = 99999;

        /// <summary>
        /// Final de taxa de amostragem.
        /// </summary>
        private int _endRate;

        /// <summary>
        /// Construtor.
        /// </summary>
        /// <param name="data">Dados das amostras.</param>
        /// <param name="analogInputChannelsLength">Quantidade de canais analógicos.</param>
        /// <param name="digitalInputChannelsLength">Quantidade de canais digitais.</param>
        public AsciiDataFileReader(Data data, int analogInputChannelsLength, int digitalInputChannelsLength) :
            base(data, analogInputChannelsLength, digitalInputChannelsLength)
        {
            _endRate = int.MaxValue;
        }

        /// <summary>
        /// Construtor.
        /// </summary>
        /// <param name="data">Dados das amostras.</param>
        /// <param name="analogInputChannelsLength">Quantidade de canais analógicos.</param>
        /// <param name="digitalInputChannelsLength">Quantidade de canais digitais.</param>
        /// <param name="endRate">Último linha do arquivo a ser lida.</param>
        public AsciiDataFileReader(Data data, int analogInputChannelsLength, int digitalInputChannelsLength, int endRate)
            : base(data, analogInputChannelsLength, digitalInputChannelsLength)
        {
            _endRate = endRate;
        }

        /// <summary>
        /// Preenche os dados das amostras.
        /// </summary>
        protected override void Populate()
        {
            Data.DataSampleRecords = new List<DataSampleRecord>();
            using (FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    for (int i = 0; i < _endRate && !sr.EndOfStream; i++)
                    {
                        string[] fields = sr.ReadLine().Split(',');
                        DataSampleRecord dataSampleRecord = new DataSampleRecord();
                        LoadIndex(dataSampleRecord, fields);
                        LoadTimestamp(dataSampleRecord, fields);
                        LoadAnalogInputChannelsValues(dataSampleRecord, fields);

                        if (_digitalInputChannelsLength > 0)
                            LoadDigitalInputChannelsValues(dataSampleRecord, fields);

                        Data.DataSampleRecords.Add(dataSampleRecord);
                    }
                }
            }
        }

        /// <summary>
        /// Carrega o índice dos dados da amostra.
        /// </summary>
        /// <param name="dataSampleRecord">Registro de dados da amostra.</param>
        /// <param name="fields">Dados em forma de vetor.</param>
        private void LoadIndex(DataSampleRecord dataSampleRecord, string[] fields)
        {
            dataSampleRecord.Index = Convert.ToUInt32(fields[_SAMPLE_INDEX_FIELD]);
        }

        /// <summary>
        /// Carrega o timestamp dos dados das amostras.
        /// </summary>
        /// <param name="dataSampleRecord">Registro de dados da amostra.</param>
        /// <param name="fields">Dados em forma de vetor.</param>
        private void LoadTimestamp(DataSampleRecord dataSampleRecord, string[] fields)
        {
            dataSampleRecord.Timestamp = Convert.ToUInt32(fields[_SAMPLE_TIMESTAMP_FIELD]);
        }

        /// <summary>
        /// Carrega os valores dos canais analógicos na dados da amostra.
        /// </summary>
        /// <param name="dataSampleRecord">Registro de dados da amostra.</param>
        /// <param name="fields">Dados em forma de vetor.</param>
        private void LoadAnalogInputChannelsValues(DataSampleRecord dataSampleRecord, string[] fields)
        {
            dataSampleRecord.AnalogInputChannelsValues = new int[_analogInputChannelsLength];
            dataSampleRecord.AnalogInputChannelsValidity = new bool[_analogInputChannelsLength];
            for (int fieldIdx = _SAMPLE_START_CHANNELS_FIELD, analogIdx = 0;
                analogIdx < _analogInputChannelsLength && fieldIdx < fields.Length;
                analogIdx++)
            {
                int value = Convert.ToInt32(fields[fieldIdx]);
                dataSampleRecord.AnalogInputChannelsValues[analogIdx] = value;
                dataSampleRecord.AnalogInputChannelsValidity[analogIdx] = value != _MISSING_ANALOG_INPUT_CHANNEL_VALUE;
                fieldIdx++;
            }
        }

        /// <summary>
        /// Carrega os valores dos canais digitais na dados da amostra.
        /// </summary>
        /// <param name="dataSampleRecord">Registro de dados da amostra.</param>
        /// <param name="fields">Dados em forma de vetor.</param>
        private void LoadDigitalInputChannelsValues(DataSampleRecord dataSampleRecord, string[] fields)
        {
            dataSampleRecord.DigitalInputChannelsStatus = new bool[_digitalInputChannelsLength];
            for (int fieldIdx = _SAMPLE_START_CHANNELS_FIELD + _analogInputChannelsLength, digitalIdx = 0;
                digitalIdx < _digitalInputChannelsLength && fieldIdx < fields.Length;
                digitalIdx++)
            {
                int value = Convert.ToInt32(fields[fieldIdx]);
                dataSampleRecord.DigitalInputChannelsStatus[digitalIdx] = Convert.ToBoolean(value);
                fieldIdx++;
            }
        }
    }
}
