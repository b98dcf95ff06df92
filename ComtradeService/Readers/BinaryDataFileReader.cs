namespace ComtradeService.Readers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using ComtradeService.Models;

    /// <summary>
    /// Leitor de arquivos binários de dados.
    /// </summary>
    public class BinaryDataFileReader : BaseDataFileReader
    {
        /// <summary>
        /// Tamanho de um campo de dois bytes.
        /// </summary>
        private const int _2BYTE_LENGTH = 2;

        /// <summary>
        /// Quantidade de bits contido em um objeto byte.
        /// </summary>
        private const int _BITS_FOR_BYTES = 8;

        /// <summary>
        /// Gets ou sets o tamanho em bytes do registro de amostra.
        /// </summary>
        public int RecordSize { get; private set; }

        /// <summary>
        /// Construtor.
        /// </summary>
        /// <param name="data">Dados das amostras.</param>
        /// <param name="analogInputChannelsLength">Quantidade de canais de entrada analógicos.</param>
        /// <param name="digitalInputChannelsLength">Quantidade de canais de entrada digitais.</param>
        public BinaryDataFileReader(Data data, int analogInputChannelsLength, int digitalInputChannelsLength) :
            base(data, analogInputChannelsLength, digitalInputChannelsLength)
        {
            RecordSize = _analogInputChannelsLength * _2BYTE_LENGTH +
                _2BYTE_LENGTH * GetDigitalInputChannelsDataBlockLength() + 8;
        }

        /// <summary>
        /// Carrega os dados das amostras.
        /// </summary>
        protected override void Populate()
        {
            FileInfo fileInfo = new FileInfo(FileName);
            int recordCounter = (int)(fileInfo.Length / RecordSize);
            Data.DataSampleRecords = new List<DataSampleRecord>();
            using (BinaryReader reader = new BinaryReader(fileInfo.OpenRead()))
            {
                for (int recordIdx = 0; recordIdx < recordCounter; recordIdx++)
                {
                    DataSampleRecord dataSampleRecord = new DataSampleRecord();
                    LoadIndex(dataSampleRecord, reader);
                    LoadTimestamp(dataSampleRecord, reader);
                    LoadAnalogInputChannelsValues(dataSampleRecord, reader);
                    if (_digitalInputChannelsLength > 0)
                        LoadDigitalInputChannelsStatus(dataSampleRecord, reader);
                    Data.DataSampleRecords.Add(dataSampleRecord);
                }
            }
        }

        /// <summary>
        /// Carrega o índice dos dados da amostra.
        /// </summary>
        /// <param name="dataSampleRecord">Registro de dados da amostra.</param>
        /// <param name="reader">Leitor do arquivo binário.</param>
        private void LoadIndex(DataSampleRecord dataSampleRecord, BinaryReader reader)
        {
            dataSampleRecord.Index = reader.ReadUInt32();
        }

        /// <summary>
        /// Carrega o timestamp da amostra.
        /// </summary>
        /// <param name="dataSampleRecord">Registro de dados da amostra.</param>
        /// <param name="reader">Leitor do arquivo binário.</param>
        private void LoadTimestamp(DataSampleRecord dataSampleRecord, BinaryReader reader)
        {
            dataSampleRecord.Timestamp = reader.ReadUInt32();
        }

        /// <summary>
        /// Carrega os valores dos canais analógicos da amostra.
        /// </summary>
        /// <param name="dataSampleRecord">Registro de dados da amostra.</param>
        /// <param name="reader">Leitor do arquivo binário.</param>
        private void LoadAnalogInputChannelsValues(DataSampleRecord dataSampleRecord, BinaryReader reader)
        {
            dataSampleRecord.AnalogInputChannelsValues = new int[_analogInputChannelsLength];
            dataSampleRecord.AnalogInputChannelsValidity = new bool[_analogInputChannelsLength];
            for (int i = 0; i < _analogInputChannelsLength; i++)
            {
                short value = reader.ReadInt16();
                dataSampleRecord.AnalogInputChannelsValues[i] = value;
                dataSampleRecord.AnalogInputChannelsValidity[i] = value != short.MinValue;
            }
        }

        /// <summary>
        /// Carrega os status dos canais digitais da amostra.
        /// </summary>
        /// <param name="dataSampleRecord">Registro de dados da amostra.</param>
        /// <param name="reader">Leitor do arquivo binário.</param>
        private void LoadDigitalInputChannelsStatus(DataSampleRecord dataSampleRecord, BinaryReader reader)
        {
            dataSampleRecord.DigitalInputChannelsStatus = new bool[_digitalInputChannelsLength];
            short[] dataBlocks = new short[GetDigitalInputChannelsDataBlockLength()];

            for (int i = 0; i < dataBlocks.Length; i++)
                dataBlocks[i] = reader.ReadInt16();

            for (int bitCounter = 0, shortSize = 16, comparedBit = 0, blockIndex = 0;
                comparedBit < _digitalInputChannelsLength; comparedBit++)
            {
                blockIndex = comparedBit / shortSize;
                bitCounter = comparedBit - blockIndex * shortSize;
                dataSampleRecord.DigitalInputChannelsStatus[comparedBit] =
                    ((dataBlocks[blockIndex] & (1 << bitCounter)) > 0) ? true : false;
            }
        }

        /// <summary>
        /// Obtém a representação em blocos de CHANNELS inteiros de 16 bits como usado na representação físico dos dados.
        /// </summary>
        /// <returns>Quantidade de blocos de 16 bits </returns>
        private int GetDigitalInputChannelsDataBlockLength()
        {
            return (int)Math.Ceiling(_digitalInputChannelsLength / (double)(_BITS_FOR_BYTES * _2BYTE_LENGTH));
        }
    }
}
