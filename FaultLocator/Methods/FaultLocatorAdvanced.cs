/*
 * Finds faults from paired records at the two line ends. Each end's waveform record is
 * Kalman-filtered to find candidate fault samples, and the matching traveling-wave record is cut
 * around each candidate time so a profile algorithm can timestamp it. All detection happens in the
 * constructor, so the inherited Calculate only turns stored timestamps into distances. Per-end
 * cursors make each detection pass take the next candidate from each end. A switch-on result stops
 * detection and keeps timestamp lists that the CheckSOTF overrides later use to place or add a
 * switch-on entry.
 */
using NLog;
using Timestamp;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using ComtradeService.Models;
using FaultLocator.Utility.Profiles;
using MathNet.Numerics.LinearAlgebra;
using ComtradeService.Interfaces;
using FaultLocator.Advanced;
using FaultLocator.Utility;
using FaultLocator.Enums;
using FaultLocator.Utility.Algorithms;

namespace FaultLocator.Methods
{
    public class FaultLocatorAdvanced : FaultLocatorBase<FaultAdvanced>, IFaultLocator
    {
        /// <summary>
        /// Harmonic count given to the Kalman filter for each current channel.
        /// </summary>
        private const int NUMBER_HARMONICS = 10;
        /// <summary>
        /// Number of samples in each ramp-fit window that scores residue growth in GetFaultIndexes.
        /// </summary>
        private const int NREG = 5;

        private MathFunctions MathFunctions = new MathFunctions();
        private FaultParameters faultParameters;
        private KalmanFilter kalmanFilter = new KalmanFilter();

        private IComtradeRecord travelingWaveSourceRecord;
        private IComtradeRecord travelingWaveTargetRecord;
        private IComtradeRecord waveFormSourceRecord;
        private IComtradeRecord waveFormTargetRecord;
        private int[] sourceCurrentCircuit;
        private int[] targetCurrentCircuit;
        /// <summary>
        /// Last accepted candidate index per end; 0 means none yet, so the next search starts from
        /// the beginning.
        /// </summary>
        private int lastFaultIndexSource;
        private int lastFaultIndexTarget;
        /// <summary>
        /// One power-system cycle in waveform samples, taken from the source record and used for
        /// both ends. For example, 1000 Hz sampling of a 50 Hz system gives floor(1/50 × 1000) =
        /// 20.
        /// </summary>
        private int minSamplesBetweenFaults;

        /// <summary>
        /// Set only when a pass classifies a switch-on event with both end times found; otherwise
        /// null, which makes CheckSOTF return at once.
        /// </summary>
        protected List<NanoDateTime> sourceSOTFTimestamps;
        protected List<NanoDateTime> targetSOTFTimestamps;

        public FaultLocatorAdvanced(IComtradeRecord travelingWaveSourceRecord, 
                                    IComtradeRecord travelingWaveTargetRecord, 
                                    IComtradeRecord waveFormSourceRecord, 
                                    IComtradeRecord waveFormTargetRecord, 
                                    int[] sourceCurrentCiruit, 
                                    int[] targetCurrentCircuit, 
                                    FaultParameters faultParameters)
        {
            this.travelingWaveSourceRecord = travelingWaveSourceRecord;
            this.travelingWaveTargetRecord = travelingWaveTargetRecord;
            this.waveFormSourceRecord = waveFormSourceRecord;
            this.waveFormTargetRecord = waveFormTargetRecord;
            this.sourceCurrentCircuit = sourceCurrentCiruit;
            this.targetCurrentCircuit = targetCurrentCircuit;
            this.faultParameters = faultParameters;

            faults = new List<FaultAdvanced>();
            lastFaultIndexSource = 0;
            lastFaultIndexTarget = 0;
            minSamplesBetweenFaults = Convert.ToInt32(Math.Floor(1 / waveFormSourceRecord.Configuration.Frequency * waveFormSourceRecord.Configuration.SampleRate));
            
            // Detection runs here, so record parsing and filtering happen at construction, and any
            // exception they raise leaves the constructor.
            ObtainFaultsTimestamp();
        }

        /// <summary>
        /// Takes the next candidate for one end, moves the cursor to it and converts it to absolute
        /// seconds. Returns -1 when the candidate vector is empty or no candidate is found past the
        /// cursor.
        /// </summary>
        private double ObtainWaveformSectionTime(Vector<double> faultIndexes, Configuration waveformConfig, Configuration travelingWaveConfig, ref int lastIndexFault)
        {
            if (faultIndexes.Count == 0)
            {
                return -1;
            }

            // The search bound is 0 on the first call and the previous index plus one cycle
            // afterwards; Min of the found indexes is the next candidate, and it is NaN when there
            // is none.
            double indexAux = MathFunctions.Min(MathFunctions.FindIndexes(faultIndexes, lastIndexFault == 0 ? 0 : lastIndexFault + minSamplesBetweenFaults));
            if (Double.IsNaN(indexAux))
            {
                return -1;
            }
             lastIndexFault = Convert.ToInt32(indexAux);

            double auxTime = Useful.GetSecondsFromTimestamp(travelingWaveConfig.StartDate);
            double kalmanTime = Useful.GetSecondsFromTimestamp(waveformConfig.StartDate);
            int samplesPerCycle = Convert.ToInt32(waveformConfig.SampleRate / waveformConfig.Frequency);
            // m mirrors m1 in GetFaultIndexes: the traveling-wave start's offset into the waveform
            // record in samples, less two cycles, or 1 when the traveling-wave record starts
            // first. It maps a window-relative index back onto the waveform timeline.
            int m = (auxTime - kalmanTime) < 0 ? 1 : Convert.ToInt32(Math.Floor((auxTime - kalmanTime) * waveformConfig.SampleRate) - 2 * samplesPerCycle);

            // Example: 1000 Hz, 20 samples per cycle, traveling-wave record starting 0.5 s after
            // the waveform record. Then m = 500 - 40 = 460, and index 10 gives waveform start +
            // (460 + 40 + 10 - 1)/1000 = start + 0.509 s.
            return kalmanTime + (m + 2 * samplesPerCycle + indexAux - 1) / waveformConfig.SampleRate;
        }

        private void ObtainFaultsTimestamp()
        {
            // Both candidate vectors are computed once; each pass of the loop consumes the next
            // candidate from each through the cursors.
            Vector<double> sourceFaultIndexes = GetFaultIndexes(travelingWaveSourceRecord, waveFormSourceRecord, sourceCurrentCircuit);
            Vector<double> targetFaultIndexes = GetFaultIndexes(travelingWaveTargetRecord, waveFormTargetRecord, targetCurrentCircuit);

            for (int i = 0; i < faultParameters.MaximumNumberOfConsecutiveFaults; i++)
            {
                int travelingWaveSourceSectionM;
                int travelingWaveTargetSectionM;

                double sourceKalmanTime = ObtainWaveformSectionTime(sourceFaultIndexes, waveFormSourceRecord.Configuration, travelingWaveSourceRecord.Configuration, ref lastFaultIndexSource);
                double targetKalmanTime = ObtainWaveformSectionTime(targetFaultIndexes, waveFormTargetRecord.Configuration, travelingWaveTargetRecord.Configuration, ref lastFaultIndexTarget);

                // Sections are cut before the negative-time check below. Their start indexes go to
                // the algorithm and to the switch-on timestamp search.
                Matrix<double> travelingWaveSourceSection = GetSection(travelingWaveSourceRecord, sourceKalmanTime, out travelingWaveSourceSectionM);
                Matrix<double> travelingWaveTargetSection = GetSection(travelingWaveTargetRecord, targetKalmanTime, out travelingWaveTargetSectionM);

                AdvancedProfile profile = GetProfile(sourceKalmanTime, targetKalmanTime, travelingWaveSourceSection, travelingWaveTargetSection);
                LoggingProfile(profile.Type, sourceKalmanTime, targetKalmanTime);

                // Running out of candidates at either end ends detection. If that pass still
                // classifies as switch-on, an invalid placeholder with minimum timestamps is
                // added, unless one exists, for Calculate to validate.
                if (sourceKalmanTime < 0 || targetKalmanTime < 0)
                {
                    if (profile.Type == EnumProfileType.SOTF)
                    {
                        FaultAdvanced SOTFEventOnlyFromSource = new FaultAdvanced(NanoDateTime.MinValue, NanoDateTime.MinValue, faultParameters.SwitchOnProfile);
                        AddSwitchOnEvent(SOTFEventOnlyFromSource);

                        return;
                    }
                    break;
                }

                // A switch-on event with both times ends detection without adding a fault; the
                // per-end switch-on timestamps are kept for CheckSOTF to resolve after distances
                // are computed.
                if (profile.Type == EnumProfileType.SOTF)
                {
                    sourceSOTFTimestamps = faultParameters.SwitchOnProfile.ObtainSOTFTimestamps(travelingWaveSourceRecord, travelingWaveSourceSectionM);
                    targetSOTFTimestamps = faultParameters.SwitchOnProfile.ObtainSOTFTimestamps(travelingWaveTargetRecord, travelingWaveTargetSectionM);
                    return;
                }

                // The profile's algorithm refines the times from both sections and their start
                // indexes and returns the fault record.
                FaultAdvanced faultAux = profile.Algorithm.ObtainNextFaultTimestamp(travelingWaveSourceRecord, 
                                                                                    travelingWaveTargetRecord, 
                                                                                    travelingWaveSourceSection, 
                                                                                    travelingWaveTargetSection, 
                                                                                    travelingWaveSourceSectionM,
                                                                                    travelingWaveTargetSectionM,
                                                                                    profile);

                // A result missing a timestamp at either end is dropped, but the loop goes on to
                // the next candidates.
                if (faultAux.timestampFromSource <= NanoDateTime.MinValue || faultAux.timestampFromTarget <= NanoDateTime.MinValue)
                {
                    continue;
                }

                faults.Add(faultAux);
            }
        }

        /// <summary>
        /// The order of tests decides the profile. Switch-on wins when enabled and seen at either
        /// end; then high attenuation, judged from DB3 wavelet maxima of both sections; then
        /// saturation; otherwise the standard profile.
        /// </summary>
        private AdvancedProfile GetProfile(double sourceKalmanTime, double targetKalmanTime, Matrix<double> travelingWaveSourceSection, Matrix<double> travelingWaveTargetSection)
        {
            if (faultParameters.SwitchOnProfile.Enabled)
            {
                if (faultParameters.SwitchOnProfile.IsSOTF(sourceKalmanTime, waveFormSourceRecord, sourceCurrentCircuit) || faultParameters.SwitchOnProfile.IsSOTF(targetKalmanTime, waveFormTargetRecord, targetCurrentCircuit))
                {
                    return faultParameters.SwitchOnProfile;
                }
            }

            var faultIncidenceTimestampFromSource = MaximumFunctions.ObtainLocalMaxIndexValueFromWavelet(travelingWaveSourceSection, EnumWaveletType.DB3);
            var faultIncidenceTimestampFromTarget = MaximumFunctions.ObtainLocalMaxIndexValueFromWavelet(travelingWaveTargetSection, EnumWaveletType.DB3);
            if (faultParameters.HighAttenuationProfile.IsHighAttenuation(faultIncidenceTimestampFromSource, faultIncidenceTimestampFromTarget))
            {
                return faultParameters.HighAttenuationProfile;
            }

            if (faultParameters.SaturatedProfile.IsSaturated(travelingWaveSourceSection, travelingWaveTargetSection))
            {
                return faultParameters.SaturatedProfile;
            }

            return faultParameters.StandardProfile;
        }

        /// <summary>
        /// Logs both record ids, the profile abbreviation and a region of interest of ±1 ms around
        /// each end's time, measured from that end's waveform record start.
        /// </summary>
        private void LoggingProfile(EnumProfileType profile, double sourceKalmanTime, double targetKalmanTime)
        {
            double KALMAN_TIMESTAMP_TOLERANCE = 0.001;
            NanoDateTime sourceWfRecordTime = waveFormSourceRecord.Configuration.StartDate;
            NanoDateTime targetWfRecordTime = waveFormTargetRecord.Configuration.StartDate;

            logger.Info($"Source TW record: {Path.GetFileNameWithoutExtension(travelingWaveSourceRecord.Id)}; Target TW record: {Path.GetFileNameWithoutExtension(travelingWaveTargetRecord.Id)}; Profile: {Constants.ProfileAbbreviations[profile]}; Source ROI: {Useful.NanoDateTimeFromSeconds(sourceWfRecordTime, sourceKalmanTime - KALMAN_TIMESTAMP_TOLERANCE).ToString()} - {Useful.NanoDateTimeFromSeconds(sourceWfRecordTime, sourceKalmanTime + KALMAN_TIMESTAMP_TOLERANCE).ToString()}; Target ROI: {Useful.NanoDateTimeFromSeconds(targetWfRecordTime, targetKalmanTime - KALMAN_TIMESTAMP_TOLERANCE).ToString()} - {Useful.NanoDateTimeFromSeconds(targetWfRecordTime, targetKalmanTime + KALMAN_TIMESTAMP_TOLERANCE).ToString()}");
        }

        /// <summary>
        /// Tries every source/target switch-on timestamp pair in order. The first pair that passes
        /// all checks becomes a valid switch-on fault, replacing any placeholder. Both times must
        /// be present, their difference within MAXIMUM_TIMESTAMP_DIFFERENCE, and the distance more
        /// than FaultMinimumDistance from each end. Example: a 100 km line with a 2 km minimum
        /// accepts only distances strictly between 2 and 98 km.
        /// </summary>
        protected override void CheckSOTF(double length, double k)
        {
            if (sourceSOTFTimestamps == null || targetSOTFTimestamps == null)
            {
                return;
            }

            foreach (var innerSourceSOTF in sourceSOTFTimestamps.ToList())
            {
                foreach (var innerTargetSOTF in targetSOTFTimestamps.ToList())
                {
                    // A missing switch-on timestamp is held as the minimum value and skipped.
                    if (innerSourceSOTF == NanoDateTime.MinValue || innerTargetSOTF == NanoDateTime.MinValue)
                    {
                        continue;
                    }

                    double differenceInSeconds = DifferenceInSeconds(innerSourceSOTF, innerTargetSOTF);
                    if (Math.Abs(differenceInSeconds) > Constants.MAXIMUM_TIMESTAMP_DIFFERENCE)
                    {
                        continue;
                    }

                    double distance = CalculateDistance(length, k, differenceInSeconds);
                    if (distance > faultParameters.SwitchOnProfile.FaultMinimumDistance && distance < length - faultParameters.SwitchOnProfile.FaultMinimumDistance)
                    {
                        FaultAdvanced SOTFEventOnlyFromSource = new FaultAdvanced(innerSourceSOTF, innerTargetSOTF, faultParameters.SwitchOnProfile);
                        SOTFEventOnlyFromSource.distanceFromSource = distance;
                        SOTFEventOnlyFromSource.distanceFromTarget = length - distance;
                        SOTFEventOnlyFromSource.isValid = true;

                        // Placeholders are dropped first so the located event replaces them;
                        // returning here means only the first accepted pair is used.
                        RemoveSOTFEvents();
                        faults.Add(SOTFEventOnlyFromSource);

                        return;
                    }
                }
            }

            // No pair placed the event, so a valid placeholder without timestamps or distances is
            // added unless a switch-on entry already exists.
            FaultAdvanced SOTFEventOnly = new FaultAdvanced(NanoDateTime.MinValue, NanoDateTime.MinValue, faultParameters.SwitchOnProfile);
            SOTFEventOnly.isValid = true;

            AddSwitchOnEvent(SOTFEventOnly);
        }

        /// <summary>
        /// Same pair search as the single-section form, using the two-section distance formula.
        /// </summary>
        protected override void CheckSOTF(double lengthSectionA, double kSectionA, double lengthSectionB, double kSectionB)
        {
            if (sourceSOTFTimestamps == null || targetSOTFTimestamps == null)
            {
                return;
            }

            // The acceptance band and distanceFromTarget use the combined length of both sections.
            double length = lengthSectionB + lengthSectionA;
            foreach (var innerSourceSOTF in sourceSOTFTimestamps.ToList())
            {
                foreach (var innerTargetSOTF in targetSOTFTimestamps.ToList())
                {
                    if (innerSourceSOTF == NanoDateTime.MinValue || innerTargetSOTF == NanoDateTime.MinValue)
                    {
                        continue;
                    }

                    double differenceInSeconds = DifferenceInSeconds(innerSourceSOTF, innerTargetSOTF);
                    if (Math.Abs(differenceInSeconds) > Constants.MAXIMUM_TIMESTAMP_DIFFERENCE)
                    {
                        continue;
                    }

                    double distance = CalculateDistance(lengthSectionA, kSectionA, lengthSectionB, kSectionB, differenceInSeconds);
                    if (distance > faultParameters.SwitchOnProfile.FaultMinimumDistance && distance < length - faultParameters.SwitchOnProfile.FaultMinimumDistance)
                    {
                        FaultAdvanced SOTFEventOnlyFromSource = new FaultAdvanced(innerSourceSOTF, innerTargetSOTF, faultParameters.SwitchOnProfile);
                        SOTFEventOnlyFromSource.distanceFromSource = distance;
                        SOTFEventOnlyFromSource.distanceFromTarget = length - distance;
                        SOTFEventOnlyFromSource.isValid = true;

                        RemoveSOTFEvents();
                        faults.Add(SOTFEventOnlyFromSource);

                        return;
                    }
                }
            }

            FaultAdvanced SOTFEventOnly = new FaultAdvanced(NanoDateTime.MinValue, NanoDateTime.MinValue, faultParameters.SwitchOnProfile);
            SOTFEventOnly.isValid = true;

            AddSwitchOnEvent(SOTFEventOnly);
        }

        /// <summary>
        /// Drops switch-on placeholders, recognised by their NaN distance, so a located switch-on
        /// fault replaces them instead of joining them.
        /// </summary>
        private void RemoveSOTFEvents()
        {
            faults.RemoveAll(o => o.profile.Type == EnumProfileType.SOTF && Double.IsNaN(o.distanceFromSource));
        }

        /// <summary>
        /// Keeps the base missing-timestamp and range checks, then lets the fault's profile
        /// algorithm refine the difference using the traveling-wave sample rate. The refined value
        /// is not range-checked again.
        /// </summary>
        protected override bool ObtainTimeDifferenceInSeconds(out double differenceInSeconds, FaultAdvanced fault)
        {
            if (!base.ObtainTimeDifferenceInSeconds(out differenceInSeconds, fault))
            {
                return false;
            }

            differenceInSeconds = fault.profile.Algorithm.ObtainTimeDifferenceInSeconds(differenceInSeconds, fault, travelingWaveSourceRecord.Configuration.SampleRate);
            return true;
        }

        /// <summary>
        /// Scores how sharply the Kalman residue of three current channels starts to grow at each
        /// waveform sample covering the traveling-wave record. It returns one value per sample,
        /// combining two threshold tests, and ObtainWaveformSectionTime reads candidates from that
        /// vector.
        /// </summary>
        private Vector<double> GetFaultIndexes(IComtradeRecord travelingWave, IComtradeRecord waveForm, int[] currentCircuit)
        {
            try
            {
                Matrix<double> waveTravelingData = Useful.GetData(travelingWave);
                Matrix<double> waveFormData = Useful.GetData(waveForm);

                double auxTime = Useful.GetSecondsFromTimestamp(travelingWave.Configuration.StartDate);
                double kalmanTime = Useful.GetSecondsFromTimestamp(waveForm.Configuration.StartDate);

                int samplesPerCycle = Convert.ToInt32(waveForm.Configuration.SampleRate / waveForm.Configuration.Frequency);
                // The window starts two cycles before the traveling-wave record start, or at the
                // first row when the traveling-wave record starts first; the second of those
                // cycles is the baseline used in GetMatrixSnr.
                int m1 = (auxTime - kalmanTime) < 0 ? 1 : Convert.ToInt32(Math.Floor((auxTime - kalmanTime) * waveForm.Configuration.SampleRate) - 2 * samplesPerCycle);

                // c is the traveling-wave record's span in waveform samples. For example, 100,000
                // rows at 1 MHz against a 10 kHz waveform gives round(100000 × 0.01) = 1000.
                int c = Convert.ToInt32(Math.Round(waveTravelingData.RowCount * (waveForm.Configuration.SampleRate / travelingWave.Configuration.SampleRate)));
                // ne adds the two lead-in cycles and NREG extra rows, so the last ramp window
                // below ends exactly on the window's last row.
                int ne = c + 2 * samplesPerCycle + NREG;
                // If the window would run past the waveform record, a zero vector sized by the
                // column count is returned instead of scores.
                if ((m1 - 1 + ne) > waveFormData.RowCount)
                {
                    return MathFunctions.Zeros(waveFormData.ColumnCount);
                }
                Matrix<double> xArray = waveFormData.SubMatrix(m1 - 1, ne, 0, waveFormData.ColumnCount);

                Matrix<double> matrixResVarAux = MathFunctions.Zeros(c + 2 * samplesPerCycle + NREG, 3);
                Matrix<double> SNR2Aux = MathFunctions.Zeros(c + 2 * samplesPerCycle + NREG, 3);

                for (int j = 0; j < 3; j++)
                {
                    // currentCircuit holds 1-based column numbers of the three channels, and only
                    // its first three entries are read. A number outside the window's columns
                    // raises LineCurrentException.
                    int i = currentCircuit[j] - 1;
                    if (xArray.ColumnCount <= i || i < 0)
                    {
                        throw new LineCurrentException();
                    }

                    kalmanFilter.ApplyFilter(xArray.Column(i).ToArray(), waveForm.Configuration.Frequency, waveForm.Configuration.SampleRate, NUMBER_HARMONICS);
                    // Only row 0 of the filter residue is kept, one column per channel.
                    matrixResVarAux.SetColumn(j, kalmanFilter.GetFilterResidue().Row(0).ToArray());

                    Vector<double> residualVariance = MathFunctions.Pow(matrixResVarAux.Column(j));
                    // Eleven equal taps of 1/11 make a moving average of the Pow of the residue.
                    Vector<double> auxLine = MathFunctions.CreateVector(11, 0.09090909090909091);
                    SNR2Aux.SetColumn(j, MathFunctions.Conv(residualVariance, auxLine, true).ToArray());
                }

                // The row-count argument reduces to c; GetMatrixSnr divides the smoothed residue
                // by its mean over the window's second cycle.
                Matrix<double> Residual = GetMatrixSnr(2 * samplesPerCycle + c - 2 * samplesPerCycle, samplesPerCycle, SNR2Aux);

                Matrix<double> snrmat = MathFunctions.Zeros(c, 3);
                Matrix<double> SVSNR2 = MathFunctions.Zeros(c, 3);

                // x is the ramp 1..NREG spread over three columns, the regressor for the fits
                // below.
                Matrix<double> x = GetMatrixX(NREG);
                Matrix<double> SNRsample = MathFunctions.CreateMatrix(NREG, matrixResVarAux.ColumnCount);

                for (int k = 0; k < c; k++)
                {
                    // Window k covers rows 2·samplesPerCycle + k + 1 through + k + NREG of the raw
                    // residue, one column per channel.
                    SNRsample = matrixResVarAux.SubMatrix(2 * samplesPerCycle + k + 1, NREG, 0, matrixResVarAux.ColumnCount);
                    // Per channel, a slope through the origin of the residue s against the ramp:
                    // Σx·s divided by the column sum of Pow(x).
                    double[] snr1 = x.PointwiseMultiply(SNRsample).ColumnSums().PointwiseDivide(MathFunctions.Pow(x).ColumnSums()).ToArray();
                    snrmat.SetRow(k, snr1);

                    var matrixVarVec = x.PointwiseMultiply(SNRsample).ColumnSums();
                    // A normalised correlation of residue and ramp: Σx·s over the square root of
                    // the product of the Pow column sums of x and s.
                    var den2 = MathFunctions.Pow(x).ColumnSums().PointwiseMultiply(MathFunctions.Pow(SNRsample).ColumnSums()).PointwisePower(0.5);

                    snr1 = matrixVarVec.PointwiseDivide(den2).ToArray();
                    SVSNR2.SetRow(k, snr1);
                }

                Matrix<double> SNRFac;
                // SNRFac combines the magnitude of each slope with Pow of its correlation, per
                // sample and channel.
                SNRFac = MathFunctions.Abs(snrmat).PointwiseMultiply(MathFunctions.Pow(SVSNR2));

                // This threshold is relative to the largest score in this window, while Residual
                // is tested against a fixed 5 since it is already divided by its baseline mean.
                double thresholdSNRFac = faultParameters.WaveformFactor * MathFunctions.Max(SNRFac.ToColumnMajorArray());
                // Transposing puts channels in rows, so ColumnSums yields one value per window
                // sample (length c), combining both tests over the three channels.
                return MathFunctions.FindIndexes(SNRFac.Transpose(), thresholdSNRFac, true).PointwiseMultiply(
                                          MathFunctions.FindIndexes(Residual.Transpose(), 5, true)).ColumnSums();
            }
            catch
            {
                throw;
            }
        }

        private Matrix<double> GetSection(IComtradeRecord travelingWave, double kalmanTime, out int indexM)
        {
            try
            {
                Matrix<double> waveTravelingData = Useful.GetData(travelingWave);

                // The section starts 1 ms before the candidate time and spans
                // TW_RECORD_WINDOW_SECONDS worth of traveling-wave samples; indexM returns that
                // start index to the caller.
                indexM = Useful.GetIndexFromTime(kalmanTime - 1E-03, travelingWave);
                int N2 = Convert.ToInt32(Constants.TW_RECORD_WINDOW_SECONDS * travelingWave.Configuration.SampleRate);
                return Useful.GetSection(travelingWave, indexM, N2);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Multiplies each column's rows from 2·nc onward (rowsAux of them) by the inverse of that
        /// column's mean over rows nc to 2·nc−1. A baseline mean of 0.5 doubles every later value;
        /// a zero mean gives an infinite factor.
        /// </summary>
        private Matrix<double> GetMatrixSnr(int rowsAux, int nc, Matrix<double> matrixResVar)
        {
            Matrix<double> A1 = matrixResVar.SubMatrix(2 * nc, rowsAux, 0, matrixResVar.ColumnCount);
            Matrix<double> A2 = MathFunctions.CreateMatrix(nc, 3);
            double[] diag = new double[A2.ColumnCount];

            for (int i = 0; i < A2.ColumnCount; i++)
            {
                for (int j = 0; j < A2.RowCount; j++)
                {
                    A2.At(j, i, matrixResVar.At(j + nc, i));
                }

                diag[i] = 1.0 / (A2.Column(i).Sum() / A2.Column(i).Count);
            }

            return A1.Multiply(Matrix<double>.Build.DenseOfDiagonalArray(diag));
        }

        /// <summary>
        /// B1 holds 1..n in one column and is multiplied by the 1×3 matrix from Ones(1, 3), giving
        /// n rows by three columns; with n = 5 the rows run from 1 to 5 in each column.
        /// </summary>
        private Matrix<double> GetMatrixX(int n)
        {
            Matrix<double> x1 = MathFunctions.Ones(1, 3);
            Matrix<double> B1 = MathFunctions.CreateMatrix(n, 1);

            for (int i = 0; i < n; i++)
            {
                B1.At(i, 0, (i + 1));
            }

            return B1.Multiply(x1);
        }
    }
}
