/*
 * Attaches stored fault location results to a list of Comtrade records and returns the same list.
 * LoadFaultLocationResultList reads every fault location, the three algorithm records and all
 * powerlines once. For each record it picks the fault locations that name it as source record, or
 * as target record if none do. Those matches must share one transmission line and one algorithm.
 * Their distances on the matching side are then pruned, summarized by FaultInformation and written
 * into the record by UpdateFaultLocationResultItems, which replaces the result for that line or
 * adds a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanreTor.Domain.Enum;
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Comtrade;
using LanreTor.Domain.Repository;
using WelreNix.Util.Properties;
using NLog;

namespace LanreTor.Domain.Service
{
    public class FaultLocationResultService
    {
        private IFaultLocationRepository faultLocationRepository;
        private IFaultLocationAlgorithmRepository faultLocationAlgorithmRepository;
        private IPowerlineRepository powerlineRepository;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The repositories are stored as given, and LoadFaultLocationResultList calls each of
        /// them.
        /// </summary>
        public FaultLocationResultService(IFaultLocationRepository faultLocationRepository,
            IFaultLocationAlgorithmRepository faultLocationAlgorithmRepository, IPowerlineRepository powerlineRepository)
        {
            this.faultLocationRepository = faultLocationRepository;
            this.faultLocationAlgorithmRepository = faultLocationAlgorithmRepository;
            this.powerlineRepository = powerlineRepository;
        }

        public List<Model.Comtrade.Comtrade> LoadFaultLocationResultList(List<Model.Comtrade.Comtrade> comtradeItems)
        {
            // When the repository returns no fault locations at all, the loop is skipped and the
            // list comes back unchanged.
            List<FaultLocation> faultLocationList = faultLocationRepository.GetList();

            if (faultLocationList.Count > 0)
            {
                FaultLocationAlgorithm advancedAlgorithm = faultLocationAlgorithmRepository.GetAdvancedAlgorithm();
                FaultLocationAlgorithm basicAlgorithm = faultLocationAlgorithmRepository.GetBasicAlgorithm();
                FaultLocationAlgorithm timestampAlgorithm = faultLocationAlgorithmRepository.GetTimestampAlgorithm();

                List<Powerline> powerlines = powerlineRepository.GetList();

                // Iterates over a copy of the list, but the records are updated in place, so the
                // returned list holds the same objects.
                foreach (Model.Comtrade.Comtrade comtrade in comtradeItems.ToList())
                {
                    int idComtrade = comtrade.Id;

                    List<FaultLocation> faultLocations =
                        faultLocationList.FindAll(o => o.SourceComtradeRecordId == idComtrade);

                    // A record that appears as source in any fault location is read from the
                    // source side only. Target-side matches are used only when there are no
                    // source-side ones, and this flag later selects DistanceFromSource or
                    // DistanceFromTarget.
                    bool fromSource = faultLocations.Count > 0;

                    if (!fromSource)
                    {
                        faultLocations = faultLocationList.FindAll(o => o.TargetComtradeRecordId == idComtrade);
                    }

                    if (faultLocations.Count > 0)
                    {
                        List<int> powerTransmissionLineIds =
                            faultLocations.Select(o => o.PowerTransmissionLineId).Distinct().ToList();

                        // Matches spread over two or more lines are logged, and the record gets no
                        // result.
                        if (powerTransmissionLineIds.Count != 1)
                        {
                            string message = string.Format("All fault locations related to Comtrade ID {0}" +
                                                           "should belong to the same Power Transmission Line", idComtrade);
                            Logger.Error(message);
                        }
                        else
                        {
                            // First throws if no loaded powerline has this id.
                            Powerline powerline = powerlines.First(pl => pl.Id == powerTransmissionLineIds[0]);

                            var switchOnEvent = false;
                            // This check runs before NaN distances are dropped, so a SWITCH_ON
                            // entry sets the flag even when its distance is NaN.
                            if (faultLocations.Any(o => o.FaultType == (int) Model.Comtrade.Comtrade.CoherentWaveFaultTypeSpecification.SWITCH_ON))
                            {
                                switchOnEvent = true;
                            }

                            // Entries with no distance on the chosen side are dropped, which can
                            // leave the list empty.
                            faultLocations.RemoveAll(fault => double.IsNaN(fromSource ? fault.DistanceFromSource : fault.DistanceFromTarget));

                            var listAlgorithmItems =
                                faultLocations.Select(o => o.FaultLocationAlgorithmId).Distinct().ToList();

                            // The ids are already distinct, so this is true whenever the remaining
                            // entries use more than one algorithm; such a record is logged as a
                            // warning and left unchanged.
                            if (listAlgorithmItems.Distinct().Count() > 1)
                            {
                                String message = string.Format("All fault locations related to Comtrade ID {0} " +
                                                               "should have the same Fault Location Algorithm", idComtrade);
                                Logger.Warn(message);
                            }
                            else
                            {
                                FaultLocationAlgorithm faultLocationAlgorithm;
                                // When every entry was dropped as NaN, the id list is empty and
                                // the short-circuit keeps it from being indexed; the advanced
                                // algorithm is then reported with an empty distance list. Any id
                                // matching neither the advanced nor the basic algorithm falls back
                                // to the timestamp algorithm.
                                if (faultLocations.Count == 0 || listAlgorithmItems[0] == advancedAlgorithm.Id)
                                {
                                    faultLocationAlgorithm = advancedAlgorithm;
                                }
                                else if (listAlgorithmItems[0] == basicAlgorithm.Id)
                                {
                                    faultLocationAlgorithm = basicAlgorithm;
                                }
                                else
                                {
                                    faultLocationAlgorithm = timestampAlgorithm;
                                }

                                List<double> distance = fromSource ?
                                    faultLocations.Select(o => o.DistanceFromSource).ToList() :
                                    faultLocations.Select(o => o.DistanceFromTarget).ToList();

                                // For each index still in range, values within 1 km of distance[i]
                                // but not equal to it are removed, and Except also merges equal
                                // values into one, so the list shrinks as the loop runs. Example:
                                // for [10.0, 10.6, 25.0], i = 0 checks 9.0 to 11.0, removes 10.6
                                // and leaves [10.0, 25.0]; i = 1 then removes nothing.
                                if (distance.Count > 1)
                                {
                                    for (int i = 0; i < distance.Count; i++)
                                    {
                                        double value = distance[i];
                                        double minValue = value - 1;
                                        double maxValue = value + 1;

                                        // Automatically remove near faults within 1 km of difference
                                        var listNearFaults = distance.Where(o => o != value && o >= minValue && o <= maxValue).ToList();
                                        distance = distance.Except(listNearFaults).ToList();
                                    }
                                }

                                // The information text is built from the pruned list, so its fault
                                // count matches the distances stored.
                                UpdateFaultLocationResultItems(comtrade, faultLocationAlgorithm, distance,
                                    powerline, FaultInformation(distance, switchOnEvent));
                            }
                        }
                    }
                }
            }

            return comtradeItems;
        }

        /// <summary>
        /// Builds the note shown with a result. When flagged, the switch-on text goes on its own
        /// line. When more than one distance remains, the count and the n-faults text follow, so
        /// for 3 distances that part reads "3 " plus the text. One or zero distances with no
        /// switch-on give an empty string.
        /// </summary>
        private string FaultInformation(List<double> distance, bool switchOnEvent)
        {
	        string strOutput = string.Empty;
            if (switchOnEvent)
            {
                strOutput += Resources.switch_on_detected + "\n";
            }

            if (distance.Count > 1)
            {
                strOutput += string.Format("{0} {1}", distance.Count, Resources.n_faults_detected);
            }

            return strOutput;
        }

        private void UpdateFaultLocationResultItems(Model.Comtrade.Comtrade comtrade, FaultLocationAlgorithm faultLocationAlgorithm,
            List<double> distance, Powerline powerline, string information)
        {
            // Results are keyed by transmission line id. An existing result for the same line is
            // overwritten field by field; otherwise a new one is added through the record.
            FaultLocationResult oldResult = comtrade.FaultLocationResultItems.Where(o => o.TransmissionLine.Id == powerline.Id).FirstOrDefault();
            if (oldResult != null)
            {
                oldResult.Distance = distance;
                oldResult.Method = faultLocationAlgorithm.TranslatedName;
                oldResult.TransmissionLine = powerline;
                oldResult.Information = information;
            }
            else
                comtrade.AddFaultLocationResult(new
                    FaultLocationResult(distance, faultLocationAlgorithm.TranslatedName, powerline, information));
        }
        
    }
}
