/*
 * Base for data-file readers: the constructor takes the Data object to fill and the analogue and
 * digital channel counts, and Read records the file name and hands all parsing to the derived
 * Populate.
 */
using ComtradeService.Interfaces;
using ComtradeService.Models;

namespace ComtradeService.Readers
{
    /// <summary>
    /// Base class per analizzare DataFile
    /// </summary>
    public abstract class BaseDataFileReader : IFileReader
    {                
        /// <summary>
        /// Set only by the constructor and left unchecked here, so derived readers get whatever
        /// counts the caller supplied.
        /// </summary>
        protected int _analogInputChannelsLength;
        protected int _digitalInputChannelsLength;

        /// <summary>
        /// Nome del file
        /// </summary>
        public string FileName { get; protected set; }

        public Data Data { get; protected set; } 
                
        public BaseDataFileReader(Data data, int analogInputChannelsLength, int digitalInputChannelsLength)
        {            
            Data = data;
            _analogInputChannelsLength = analogInputChannelsLength;
            _digitalInputChannelsLength = digitalInputChannelsLength;
        }

        #region IFileReader

        /// <summary>
        /// The record type argument is ignored; FileName is set before Populate because Populate
        /// takes no arguments.
        /// </summary>
        public void Read(string fileName, string comtradeRecordType = null)
        {
            FileName = fileName;
            Populate();
        }

        #endregion

        #region Metodi abstract

        protected abstract void Populate();

        #endregion
    }
}
