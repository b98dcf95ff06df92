/*
 * Reads the fault location lines that a recorder wrote into a zipped record's header. The .hdr
 * entries of the zip at comtradeRecordPath are extracted into one memory stream and read back as
 * text. That text is cut into non-blank rows of tab-separated fields. Only rows after a "fault
 * location" heading row, and before any "date" row, become LocationFaultLine objects.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Ionic.Zip;
using LanreTor.Domain.Enum;
using LanreTor.Domain.Model.Comtrade;
using LanreTor.Domain.Model.Equipment;

namespace LanreTor.Domain.Model
{
	public partial class LocationFaultLine
	{
		public static List<LocationFaultLine> GetZicLocationFaultLine(Equipment.Equipment equipment, Comtrade.Comtrade comtrade, string comtradeRecordPath)
		{
			var memoryStream = new MemoryStream();
			var content = string.Empty;


			var locationFaultLines = new List<LocationFaultLine>();
			using (var zipFile = new ZipFile(comtradeRecordPath))
			{
				foreach (var zipEntry in zipFile.Entries.Where(zipEntry => zipEntry.FileName.Contains(".hdr")).ToList())
				{
					zipEntry.Extract(memoryStream);
					var sr = new StreamReader(memoryStream);
					memoryStream.Position = 0;
					content = sr.ReadToEnd();
				}

				var fullContent = Regex.Split(content, System.Environment.NewLine).ToList();

				fullContent.RemoveAll(string.IsNullOrWhiteSpace);

				var isLocationFaultLine = false;
				var containsDate = false;

				foreach (var locationFaultLineContent in fullContent.Select(x => x.Trim('\t')).Select(striped => striped.Trim('\n')).Select(striped => striped.Trim()).Select(striped => striped.Split('\t').ToList()))
				{
					locationFaultLineContent.RemoveAll(o => o == string.Empty);

					// Once a row starting with "date" is seen, containsDate stays true, so that
					// row and every later one are skipped.
					if (locationFaultLineContent[0].ToLower() == "date")
					{
						containsDate = true;
					}

					if (isLocationFaultLine && !containsDate)
					{
						string faultTypeStr;
						string length;
						// A second field such as "X, 12.345 Km" splits at the comma into type text
						// "X" and length "12.345 Km". With no comma, the whole field is the type
						// and the length is empty.
						if (locationFaultLineContent[1].Split(new[] { ',' }).Count() > 1)
						{
							faultTypeStr = locationFaultLineContent[1].Split(new[] { ',' })[0].Trim();
							length = locationFaultLineContent[1].Split(new[] { ',' })[1].Trim();
						}
						else
						{
							faultTypeStr = locationFaultLineContent[1];
							length = string.Empty;
						}

						// Spaces are removed before parsing. Text that matches no FaultType name
						// makes Enum.Parse throw, which ends the whole read.
						var faultType = (FaultType)System.Enum.Parse(typeof(FaultType), faultTypeStr.Replace(" ", ""));

						var locationFaultLine = new LocationFaultLine
						{
							Circuit = locationFaultLineContent[0],
							Length = length,
							Type = (int)faultType
						};

						// Rows with type 0, or with a length of exactly "0.000 Km", are dropped.
						if (locationFaultLine.Type != 0 && locationFaultLine.Length != "0.000 Km")
						{
							if (locationFaultLine.Length == null)
								locationFaultLine.Length = string.Empty;

							locationFaultLines.Add(locationFaultLine);
						}
					}

					// This check runs after the row is handled, so the heading row itself is never
					// parsed and parsing starts on the next row.
					if (locationFaultLineContent[0].ToLower() == "fault location")
					{
						isLocationFaultLine = true;
					}
				}

				memoryStream.Dispose();

				return locationFaultLines;
			}
		}
	}
}
