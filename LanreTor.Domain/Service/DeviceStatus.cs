/*
 * Fills an Equipment object from a device status XML fragment: dates, time quality, alarms,
 * hardware readings, coolers, memory section values and firmware version. The alarm and cooler
 * lists are replaced on each call, so entries from earlier calls do not accumulate. The dates are
 * updated only when they parse; otherwise the previous values stay. The hardware, memory,
 * temperature and battery elements and the five mandatory memory children are dereferenced
 * directly. If any of them is absent, Element returns null and the call throws before FlagStatus
 * is set.
 */
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Useful.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LanreTor.Domain.Service
{
    internal class DeviceStatus
    {
        public static void Status(Model.Equipment.Equipment equipment, XContainer container)
        {
            // Reset List
            equipment.AlarmList = new List<Model.Alarm>();
            equipment.CoolerList = new List<Cooler>();

            DateTime date;
            if (DateTime.TryParse(ElementValue.GetElementValue(container, "date"), out date))
            {
                equipment.Date = date;
            }

            DateTime lastPowerUp;
            if (DateTime.TryParse(ElementValue.GetElementValue(container, "last_power_up"), out lastPowerUp))
            {
                equipment.LastPowerUp = lastPowerUp;
            }

            equipment.TimeQuality = ElementValue.GetElementValue(container, "timequality");

            // Parsing ALARM DEVICE
            var warningNodes = container.Descendants("warnings").DescendantNodes().ToList();
            // Each call starts the list with a cleared CommunicationError alarm.
            var notRespondAlarm = new Model.Alarm
            {
                Type = (int)Enum.AlarmNames.CommunicationError,
                State = false,
                EquipmentId = equipment.Id
            };
            equipment.AlarmList.Add(notRespondAlarm);

            // DescendantNodes yields every element followed by its text node, so alarms are taken
            // from even positions. Example: <a>1</a><b>0</b> yields [a, "1", b, "0"], and nodes 0
            // and 2 are used. A warning element without exactly one text node shifts this pairing.
            for (var i = 0; i < warningNodes.Count / 2; i++)
            {
                var alarm = new Model.Alarm(warningNodes[i * 2]);
                // A reported CommunicationError is stored as LostTWlink with the same state,
                // leaving the leading entry as the only CommunicationError.
                if (alarm.Type == (int)Enum.AlarmNames.CommunicationError)
                {
                    var lostTwLinkAlarm = new Model.Alarm
                    {
                        Type = (int)Enum.AlarmNames.LostTWlink,
                        State = alarm.State,
                        EquipmentId = equipment.Id
                    };
                    equipment.AlarmList.Add(lostTwLinkAlarm);
                }
                else
                {
                    equipment.AlarmList.Add(alarm);
                }
            }

            // Parsing HARDWARE
            var hardwareNode = container.Element("hardware");
            var temperatureNode = hardwareNode.Element("temperature");
            var batteryNode = hardwareNode.Element("battery");

            equipment.Temperature = temperatureNode.Value;
            equipment.Battery = batteryNode.Value;

            // Coolers are checked from cooler0 to cooler7, so the list holds at most eight in
            // index order and skips absent indices.
            if (hardwareNode.Element("cooler0") != null)
            {
                var cooler = new Cooler(hardwareNode.Element("cooler0"));
                equipment.CoolerList.Add(cooler);
            }
            if (hardwareNode.Element("cooler1") != null)
            {
                var cooler = new Cooler(hardwareNode.Element("cooler1"));
                equipment.CoolerList.Add(cooler);
            }
            if (hardwareNode.Element("cooler2") != null)
            {
                var cooler = new Cooler(hardwareNode.Element("cooler2"));
                equipment.CoolerList.Add(cooler);
            }
            if (hardwareNode.Element("cooler3") != null)
            {
                var cooler = new Cooler(hardwareNode.Element("cooler3"));
                equipment.CoolerList.Add(cooler);
            }
            if (hardwareNode.Element("cooler4") != null)
            {
                var cooler = new Cooler(hardwareNode.Element("cooler4"));
                equipment.CoolerList.Add(cooler);
            }
            if (hardwareNode.Element("cooler5") != null)
            {
                var cooler = new Cooler(hardwareNode.Element("cooler5"));
                equipment.CoolerList.Add(cooler);
            }
            if (hardwareNode.Element("cooler6") != null)
            {
                var cooler = new Cooler(hardwareNode.Element("cooler6"));
                equipment.CoolerList.Add(cooler);
            }
            if (hardwareNode.Element("cooler7") != null)
            {
                var cooler = new Cooler(hardwareNode.Element("cooler7"));
                equipment.CoolerList.Add(cooler);
            }

            var memoryNode = container.Element("memory");
            var disturbanceNode = memoryNode.Element("disturbance");
            var faultNode = memoryNode.Element("fault");
            var logNode = memoryNode.Element("log");
            var soeNode = memoryNode.Element("soe");
            var steadystateNode = memoryNode.Element("steadystate");

            equipment.Disturbance = disturbanceNode.Value;
            equipment.Fault = faultNode.Value;
            equipment.Log = logNode.Value;
            equipment.SequenceOfEvents = soeNode.Value;
            equipment.SteadyState = steadystateNode.Value;
            // Unlike the other memory children, tw is optional, and TravelingWave keeps its
            // previous value when tw is absent.
            if (memoryNode.Element("tw") != null)
            {
                var twNode = memoryNode.Element("tw");
                equipment.TravelingWave = twNode.Value;
            }
            equipment.FirmwareVersion = ElementValue.GetElementValue(container, "firmware_version");
            // Reached only when none of the parsing above threw.
            equipment.FlagStatus = true;
        }
    }
}
