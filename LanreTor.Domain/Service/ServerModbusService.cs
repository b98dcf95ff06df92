/*
 * Publishes fault distance results over Modbus input registers. The constructor starts a Modbus
 * server listening and launches a background task. Producers call AddModbusUpdate, which queues
 * line id and distance pairs in a bounded buffer. The background task takes one pair at a time and
 * writes it into registers 2 to 4, then sleeps for the configured interval. So at most one update
 * is published per interval, and later entries wait in the queue. StopUpdateRegisterThread ends
 * the loop and Stop closes the listener; the two are independent calls.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using EasyModbus;
using NLog;

namespace LanreTor.Domain.Service
{
    public class ServerModbusService
    {
        public const int KILOMETERS_TO_METERS = 1000;
        public const int TIME_BETWEEN_REGISTERS_UPDATE_MS = 60000;

        /// <summary>
        /// Capacity of the queue; additions beyond this many waiting entries are dropped.
        /// </summary>
        private const int MODBUS_UPDATE_BUFFER_LIMIT = 100;

        private static readonly Logger logger = LogManager.GetLogger("serverModbus");

        private ModbusServer modbusServer;
        
        private Task taskUpdateRegisters;
        private BlockingCollection<ModbusRegistersInfo> registerUpdateInfo;
        
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Shared between the task start and the blocking Take, so cancelling the source also wakes
        /// a Take that is waiting.
        /// </summary>
        private CancellationToken cancellationToken;
        private int registersUpdateIntervalMiliseconds;

        public ServerModbusService() : this(TIME_BETWEEN_REGISTERS_UPDATE_MS)
        {
        }

        public ServerModbusService(int registersUpdateIntervalMiliseconds)
        {
            this.registersUpdateIntervalMiliseconds = registersUpdateIntervalMiliseconds;
            modbusServer = new ModbusServer();
            // The server listens as soon as the object is built, before any register holds data.
            modbusServer.Listen();
            cancellationTokenSource = new CancellationTokenSource();
            registerUpdateInfo = new BlockingCollection<ModbusRegistersInfo>(MODBUS_UPDATE_BUFFER_LIMIT);

            RunUpdateRegisterThread();
        }

        public void AddModbusUpdate(int transmissionLineId, double distance)
        {
            ModbusRegistersInfo info = new ModbusRegistersInfo(transmissionLineId, distance);
            // Waits at most 1 ms for space, and the return value is ignored. When the queue holds
            // 100 entries, the update is discarded without any log.
            registerUpdateInfo.TryAdd(info, 1);
        }

        /// <summary>
        /// Closes the Modbus listener only; the register update task keeps running until
        /// StopUpdateRegisterThread is called.
        /// </summary>
        public void Stop()
        {
            if(modbusServer != null) {
                modbusServer.StopListening();
            }
        }

        /// <summary>
        /// Splits by the machine's byte order. On little-endian hardware, 123456 (0x0001E240) gives
        /// words 0xE240, read as -7616, and 1.
        /// </summary>
        public short[] ConvertInt32ToTwoInt16(int value)
        {
            byte[] valueBytes = BitConverter.GetBytes(value);
            byte[] firstBytes = { valueBytes[0], valueBytes[1] };
            byte[] secondBytes = { valueBytes[2], valueBytes[3] };

            short firstWord = BitConverter.ToInt16(firstBytes, 0);
            short secondWord = BitConverter.ToInt16(secondBytes, 0);

            return new[] { firstWord, secondWord };
        }

        public void StopUpdateRegisterThread()
        {
            cancellationTokenSource.Cancel();
        }

        public bool IsUpdateRegisterThreadRunning()
        {
            return taskUpdateRegisters.Status == TaskStatus.Running;
        }

        #region Private functions

        private void RunUpdateRegisterThread()
        {
            if (taskUpdateRegisters != null && IsUpdateRegisterThreadRunning())
            {
                return;
            }

            cancellationToken = cancellationTokenSource.Token;
            Action action = () =>
            {
                while (true)
                {
                    // UpdateRegisters blocks until an entry is queued or cancellation is
                    // requested. The sleep after it spaces published updates at least one interval
                    // apart.
                    UpdateRegisters();

                    // Checked after the update, so a cancelled Take logs an error once before the
                    // loop exits.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                    
                    Thread.Sleep(registersUpdateIntervalMiliseconds);
                }
            };

            try
            {
                taskUpdateRegisters = Task.Factory.StartNew(action, cancellationToken, TaskCreationOptions.None, TaskScheduler.Default);
            }
            catch (Exception ex)
            {
                logger.Error($"Error starting modbus register update thread. Reason: {ex.Message}");
            }
        }

        private bool UpdateRegisters()
        {
            try
            {
                ModbusRegistersInfo info = registerUpdateInfo.Take(cancellationToken);

                // Ids above 32767 make Convert throw OverflowException, which the general catch
                // logs, and the entry is lost.
                short lineId = Convert.ToInt16(info.TransmissionLineId);
                // Kilometres are converted to metres and rounded by Convert.ToInt32 to the nearest
                // even value on ties. For example, 12.3456 km becomes 12346.
                Int32 distance = Convert.ToInt32(info.Distance * KILOMETERS_TO_METERS);
                short[] distanceArray = ConvertInt32ToTwoInt16(distance);

                modbusServer.inputRegisters[2] = lineId;        // The third register holds the line ID
                modbusServer.inputRegisters[3] = distanceArray[0];      // The fourth register holds the lower two bytes of the Int32 from the distance
                modbusServer.inputRegisters[4] = distanceArray[1];      // The fifth register holds the higher two bytes of the Int32 from the distance
                
                return true;
            }
            catch (OperationCanceledException)
            {
                logger.Error($"Unable to update the registers of the Modbus Server. Reason: OperationCanceledException");
                return false;
            }
            catch (Exception ex)
            {
                logger.Error($"Unable to update the registers of the Modbus Server. Reason: {ex.Message}");
                return false;
            }
        }

        private class ModbusRegistersInfo
        {
            public int TransmissionLineId;
            public double Distance;
            public ModbusRegistersInfo(int transmissionLineId, double distance)
            {
                this.TransmissionLineId = transmissionLineId;
                this.Distance = distance;
            }
        }

        #endregion
    }
}
