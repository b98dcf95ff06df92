/*
 * Converts the data file of a COMTRADE record packed in a .zic archive between ASCII and binary
 * layouts, in place. ConvertTo extracts the archive into a folder under the system temp path and
 * checks whether the .cfg text already contains the target format word. If it does not, ConvertTo
 * reads the configuration and rewrites the .dat into a .tmp file through ConvertToBinaryData or
 * ConvertToAsciiData, and rewrites the .cfg by swapping the format word. The rewritten files then
 * replace the extracted ones and the folder is recompressed over the archive. Any failure is
 * logged and reported as false.
 */
using System;
using System.IO;
using Archiver;
using ComtradeService.Models;
using ComtradeService.Readers;
using NLog;

namespace LanreTor.Domain.Service
{
    public class DataConverter
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Field positions in one comma-separated ASCII sample line: the sample index, the
        /// timestamp, and then the channel values from position 2 on.
        /// </summary>
        private const int SAMPLE_INDEX_FIELD = 0;
        private const int SAMPLE_TIMESTAMP_FIELD = 1;
        private const int SAMPLE_START_CHANNELS_FIELD = 2;

        /// <summary>
        /// Format words that are searched for in the .cfg text and swapped within it.
        /// </summary>
        private const string ASCII = "ASCII";
        private const string BINARY = "BINARY";

        /// <summary>
        /// Returns true both after converting and when the .cfg already mentions BINARY, in which
        /// case the archive is left untouched.
        /// </summary>
        public static bool ConvertComtradeAsciiDataToBinaryData(string path, string fileName)
        {
            return ConvertTo(path, fileName, BINARY);
        }

        public static bool ConvertComtradeBinaryDataToAscii(string path, string fileName)
        {
            return ConvertTo(path, fileName, ASCII);
        }

        /// <summary>
        /// Example: fileName "rec.zic" is extracted to a "rec" folder under the temp path, which
        /// must then contain rec.dat and rec.cfg. The method returns false if the data conversion
        /// fails or any step throws.
        /// </summary>
        static bool ConvertTo(string path, string fileName, string format)
        {
            try
            {
                // Replace removes every ".zic" in the name, not only a trailing extension.
                var newFileName = fileName.Replace(".zic", "");
                var temporaryZipFullName = Path.Combine(path, fileName);

                var temporaryUnzipPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), newFileName));
                var temporaryDatFullName = Path.Combine(temporaryUnzipPath.FullName, newFileName + ".dat");
                var temporaryCfgFullName = Path.Combine(temporaryUnzipPath.FullName, newFileName + ".cfg");

                var unzippedFileInfo = new FileInfo(temporaryZipFullName);
                Extractor.ExtractTo(unzippedFileInfo, temporaryUnzipPath, true);

                var configFileContent = ReadTextFileContent(temporaryCfgFullName);
                // An ordinal substring test, so the format word appearing anywhere in the .cfg
                // counts as already converted and skips straight to cleanup.
                if (configFileContent.IndexOf(format, StringComparison.Ordinal) == -1)
                {
                    // The configuration supplies EndRate, which is used as the number of samples
                    // to convert, and the analog and digital channel counts that fix the record
                    // layout.
                    var configuration = new Configuration();
                    var configurationReader = new ConfigurationFileReader(configuration);
                    configurationReader.Read(temporaryCfgFullName);

                    var temporaryDatConvertedFullName = temporaryDatFullName + ".tmp";
                    var temporaryCfgConvertedFullName = temporaryCfgFullName + ".tmp";
                    var converted = false;
                    if (format == BINARY)
                    {
                        using (var fstream = new FileStream(temporaryDatFullName, FileMode.Open, FileAccess.Read))
                        {
                            using (var sr = new StreamReader(fstream))
                            {
                                converted = ConvertToBinaryData(sr, configuration.EndRate, configuration.AnalogInputChannels, configuration.DigitalInputChannels, temporaryDatConvertedFullName, newFileName);
                            }
                        }
                        // Replace swaps every occurrence of ASCII in the .cfg text, not only the
                        // format field.
                        WriteTextFileContent(temporaryCfgConvertedFullName, configFileContent.Replace(ASCII, BINARY));
                    }
                    else
                    {
                        using (var fstream = new FileStream(temporaryDatFullName, FileMode.Open, FileAccess.Read))
                        {
                            using (var binaryReader = new BinaryReader(fstream))
                            {
                                converted = ConvertToAsciiData(binaryReader, configuration.EndRate, configuration.AnalogInputChannels, configuration.DigitalInputChannels, temporaryDatConvertedFullName, newFileName);
                            }
                        }
                        WriteTextFileContent(temporaryCfgConvertedFullName, configFileContent.Replace(BINARY, ASCII));
                    }

                    // On failure the partial .tmp data and the whole extracted folder are removed,
                    // so the archive keeps its original contents.
                    if (!converted)
                    {
                        File.Delete(temporaryDatConvertedFullName);
                        Directory.Delete(temporaryUnzipPath.FullName, true);
                        return false;
                    }

                    // Each original is deleted first because File.Move throws when the destination
                    // already exists.
                    File.Delete(temporaryDatFullName);
                    File.Move(temporaryDatConvertedFullName, temporaryDatFullName);
                    File.Delete(temporaryCfgFullName);
                    File.Move(temporaryCfgConvertedFullName, temporaryCfgFullName);

                    // Compressed beside the original first, so a failure leaves the original in place.
                    Compressor.CompressDirectoryTo(new FileInfo(temporaryZipFullName + ".tmp"), temporaryUnzipPath);
                    // The original archive is removed only after the new one has been fully
                    // written beside it.
                    File.Delete(temporaryZipFullName);
                    File.Move(temporaryZipFullName + ".tmp", temporaryZipFullName);
                }

                // Runs on both the converted path and the already-in-format path.
                Directory.Delete(temporaryUnzipPath.FullName, true);

                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorException($"Error converting {fileName}. Leaving file with original format.", ex);
                return false;
            }
        }

        static string ReadTextFileContent(string fullName)
        {
            string textFileContent;
            using (var stream = File.OpenText(fullName))
            {
                textFileContent = stream.ReadToEnd();
            }

            return textFileContent;
        }

        /// <summary>
        /// File.CreateText overwrites an existing file, so a leftover .tmp from an earlier run is
        /// replaced.
        /// </summary>
        static void WriteTextFileContent(string fullName, string content)
        {
            using (var sw = File.CreateText(fullName))
            {
                sw.Write(content);
            }
        }

        /// <summary>
        /// Reads endRate text lines and writes each as an Int32 index, an Int32 timestamp, one
        /// Int16 per analog value, and the digital states packed into Int16 words. Example with 2
        /// analogs and 3 digitals: "1,100,5,-3,1,0,1" becomes 1, 100, 5, -3 and the single word 5,
        /// since bits 0 and 2 are set, giving 14 bytes per record.
        /// </summary>
        static bool ConvertToBinaryData(TextReader streamReader, int endRate, int analogChannels, int digitalChannels, string datFullName, string comtradeName)
        {
            try
            {
                using (var writer = new BinaryWriter(File.Open(datFullName, FileMode.Create)))
                {
                    for (var i = 0; i < endRate; i++)
                    {
                        // ReadLine returns null when the file has fewer than endRate lines, so
                        // Split throws and the catch reports failure.
                        var line = streamReader.ReadLine().Split(',');

                        // Convert.ToInt32 throws FormatException for non-integer text such as
                        // "1.5", which is also caught below.
                        writer.Write(Convert.ToInt32(line[SAMPLE_INDEX_FIELD]));
                        writer.Write(Convert.ToInt32(line[SAMPLE_TIMESTAMP_FIELD]));
                        // Analog values one 16-bit word each, then the digital states 16 to a word.
                        var digitalsGroups = new short[(int)Math.Ceiling((double)digitalChannels / 16)];
                        for (var j = SAMPLE_START_CHANNELS_FIELD; j < line.Length; j++)
                        {
                            // Negative values are analog positions. For example, with 2 analogs,
                            // field j=4 maps to digital channel 0.
                            var digitalChannel = j - SAMPLE_START_CHANNELS_FIELD - analogChannels;
                            if (digitalChannel < 0)
                                writer.Write(Convert.ToInt16(line[j]));
                            else if (Convert.ToInt16(line[j]) != 0)
                                digitalsGroups[digitalChannel / 16] |= (short)(1 << (digitalChannel % 16));
                        }
                        // The full word count is written for every sample, even when no bit is
                        // set.
                        foreach (var digitalsGroup in digitalsGroups)
                        {
                            writer.Write(digitalsGroup);
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorException($"Error converting comtrade record {comtradeName} to Binary. Leaving file with original format.", ex);
                return false;
            }
        }

        /// <summary>
        /// Reverses ConvertToBinaryData and reads the same record layout. Example: with 2 analogs
        /// and 3 digitals, the values 1, 100, 5, -3 and the word 5 become "1,100,5,-3,1,0,1".
        /// </summary>
        static bool ConvertToAsciiData(BinaryReader streamReader, int endRate, int analogChannels, int digitalChannels, string datFullName, string comtradeName)
        {
            try
            {
                using (var writer = File.CreateText(datFullName))
                {
                    for (var i = 0; i < endRate; i++)
                    {
                        // ReadInt32 throws EndOfStreamException if the data holds fewer than
                        // endRate records, and the catch then reports failure.
                        var sampleNumber = streamReader.ReadInt32();
                        var timestamp = streamReader.ReadInt32();
                        writer.Write(sampleNumber + ",");
                        writer.Write(timestamp);

                        if (analogChannels > 0)
                        {
                            for (var j = 0; j < analogChannels; j++)
                            {
                                writer.Write(",");
                                var analog = streamReader.ReadInt16();
                                writer.Write(analog);
                            }
                        }

                        if (digitalChannels > 0)
                        {
                            var digitalBitsInOneShort = 16;
                            // Must equal the word count the binary writer used,
                            // ceil(digitalChannels/16), or every later record is read misaligned.
                            var digitalsGroups = new short[(int)Math.Ceiling((double)digitalChannels / digitalBitsInOneShort)];
                            for (var d = 0; d < digitalsGroups.Length; d++)
                            {
                                digitalsGroups[d] = streamReader.ReadInt16();
                            }

                            var channelIndex = 0;
                            var digitalGroupsIndex = 0;
                            for (; channelIndex < digitalChannels; channelIndex++)
                            {
                                writer.Write(",");
                                digitalGroupsIndex = channelIndex / digitalBitsInOneShort;
                                var digitalBit = channelIndex - (digitalGroupsIndex * digitalBitsInOneShort);
                                // The mask test also holds for bit 15, because the negative short
                                // sign-extends and keeps that bit set. Convert.ToInt16 turns the
                                // bool into 1 or 0.
                                var digital = Convert.ToInt16((digitalsGroups[digitalGroupsIndex] & (1 << digitalBit)) > 0);
                                writer.Write(digital);
                            }
                        }

                        // Every line ends with "\n" whatever the platform's line ending.
                        writer.Write("\n");
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorException($"Error converting comtrade record {comtradeName} to ASCII. Leaving file with original format.", ex);
                return false;
            }
        }
    }
}
