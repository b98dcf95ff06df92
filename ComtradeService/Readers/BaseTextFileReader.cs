/*
 * Base for text-file readers: Read loads every line of the named file into Lines, then calls the
 * derived Populate to parse them.
 */
using ComtradeService.Interfaces;
using System.Collections.Generic;
using System.IO;

namespace ComtradeService.Readers
{
    /// <summary>
    /// Base class per file di tipo testo
    /// </summary>
    public abstract class BaseTextFileReader : IFileReader
    {        
        /// <summary>
        /// Nome del file
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Linee del file
        /// </summary>
        public List<string> Lines { get; private set; }

        #region IFileReader

        public void Read(string fileName, string comtradeRecordType = null)
        {
            FileName = fileName;

            FileInfo fileInfo = new FileInfo(FileName);

            // A new list on every call, so a second Read replaces the old lines.
            Lines = new List<string>();

            // OpenText reads UTF-8; ReadLine strips line endings, and the file is closed before
            // Populate runs.
            using (StreamReader reader = fileInfo.OpenText())
            {
                string line;

                // Read entire file
                while ((line = reader.ReadLine()) != null)
                {
                    Lines.Add(line);
                }
            }

            Populate();
        }

        #endregion


        #region Metodi astratti

        protected abstract void Populate();
       

        #endregion
    }
}
