using ComtradeService.Models;
using ComtradeService.Interfaces;
using MathNet.Numerics.LinearAlgebra;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Timestamp;

namespace FaultLocator.Utility
{
    /// <summary>
    /// This class contains useful functions
    /// </summary>
    public static class Useful
    {
        /// <summary>
        /// Receive a comtrade file and return all it's values
        /// Each value is calculated by the multiplier + offset
        /// </summary>
        public static Matrix<double> GetData(IComtradeRecord record)
        {
            try
            {
                var mathFunctions = new MathFunctions();
                int rows = record.Data.DataSampleRecords.Count;
                int columns = record.Configuration.AnalogInputChannels;
                var matrixData = mathFunctions.CreateMatrix(rows, columns);
                for (int r = 0; r < rows; r++)
                {
                    for (int c = 0; c < columns; c++)
                    {
                        int value = record.Data.DataSampleRecords[r].AnalogInputChannelsValues[c];
                        matrixData.At(r, c, (record.Configuration.AnalogInputChannelHeaders[c].Multiplier * value) + record.Configuration.AnalogInputChannelHeaders[c].Offset);
                    }
                }
                return matrixData;
            }
            catch
            {
                throw;
            }
        }

        public static string ReadFile(string fileName)
        {
            string result = string.Empty;
            try
            {
                string textFile = result;
                Assembly _assembly = Assembly.GetExecutingAssembly();
                var lstResourceNames = _assembly.GetManifestResourceNames().ToList();
                string resourceName = lstResourceNames.Find(o => o.IndexOf($".{fileName}") > 0);
                if (resourceName == null)
                    return result;

                using (Stream stream = _assembly.GetManifestResourceStream(resourceName))
                using (StreamReader reader = new StreamReader(stream))
                {
                    textFile = reader.ReadToEnd();
                }

                return textFile;
            }
            catch
            {
                return result;
            }
        }

        /// <summary>
        /// Calculates the sample index in Comtrade from the time passed by parameter in Seconds
        /// </summary>
        public static int GetIndexFromTime(double time, IComtradeRecord comtrade)
        {
            double startSecondsComtrade = GetSecondsFromTimestamp(comtrade.Configuration.StartDate);
            // If the time it's lesser than comtrade start time, return index 1 (first index)
            if (time < startSecondsComtrade)
            {
                return 1;
            }

            int index = Convert.ToInt32(Math.Floor((time - startSecondsComtrade) * comtrade.Configuration.SampleRate));
            if (index == 0)
            {
                index++;
            }
            int numberOfSamples = comtrade.Data.DataSampleRecords.Count;

            // If the index calculated it's greater than Comtrade samples, return the last index
            if (index > numberOfSamples)
            {
                return numberOfSamples;
            }

            return index;
        }

        public static double GetSecondsFromTimestamp(NanoDateTime date)
        {
            return (date.Hour * 3600) + (date.Minute * 60) + date.Second + (date.Nanoseconds / 1e9);
        }
        /// <summary>
        /// Calculates the time NanoDateTime from the time passed by parameter in Seconds
        /// </summary>
        public static NanoDateTime NanoDateTimeFromSeconds(NanoDateTime startDate, double secondsFromStart)
        {
            double startSeconds =  GetSecondsFromTimestamp(startDate);
            double difference = secondsFromStart - startSeconds;

            return startDate.AddNanoseconds(difference * 1e9);
        }

        public static Matrix<double> GetSection(IComtradeRecord record, int beginIndex, int rows)
        {
            try
            {
                var mathFunctions = new MathFunctions();
                var matrix = GetData(record);
                if (((rows + beginIndex) - 1) > record.Data.DataSampleRecords.Count)
                {
                    rows = record.Data.DataSampleRecords.Count - beginIndex + 1;
                }

                var newMatrix = mathFunctions.CreateMatrix(rows, matrix.ColumnCount);
                //Begin index subtracted by one, because the rows of MathNet are zero based
                return matrix.SubMatrix(beginIndex - 1, rows, 0, matrix.ColumnCount);
            }
            catch
            {
                throw;
            }
        }
    }
}
