/*
 * Runs a background TCP accept loop on port 22 of every local address that records each connecting
 * peer's IP and then drops the connection. The constructor creates the listener and starts the
 * thread at once, so listening begins as soon as an instance exists. Stop clears the shared
 * Continue flag before stopping the listener. The blocked accept then throws, and the loop ends
 * without logging that exception.
 */
using NLog;
using LanreTor.Domain.Repository;
using LanreTor.Domain.Service;
using LanreTor.Useful;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LanreTor.Domain.Model
{
    public class EquipmentListener
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public TcpListener TcpListener;
        public Thread Thread;
        /// <summary>
        /// Read by the accept loop on each pass, and by the catch to tell a shutdown from a real
        /// failure.
        /// </summary>
        public bool Continue = true;
        private readonly PoolManager poolManager;
        private readonly Dictionary<int, int> equipmentDownloadRequest;
        private readonly Service.Equipment equipmentService;

        public EquipmentListener(PoolManager poolManager, IEquipmentRepository equipmentRepository, IComtradeRepository comtradeRepository, ILocationFaultLineRepository locationFaultLineRepository, Dictionary<int, int> equipmentDownloadRequest, IPowerlineRepository powerlineRepository, Service.Equipment equipmentService)
        {
            this.poolManager = poolManager;
            this.equipmentDownloadRequest = equipmentDownloadRequest;
            this.equipmentService = equipmentService;

            TcpListener = new TcpListener(IPAddress.Any, 22); //22 porta SSH
            // The thread is started only after TcpListener is assigned, because the loop calls
            // Start and AcceptTcpClient on it.
            Thread = new Thread(() => { ListenForClients(equipmentRepository, comtradeRepository, locationFaultLineRepository, powerlineRepository); });
            Thread.Start();
        }

        /// <summary>
        /// Listener que aceita as conexões dos equipamentos pela porta 22, registra o IP no log e fecha a conexão imediatamente
        /// </summary>
        /// <param name="equipmentRepository"></param>
        /// <param name="comtradeRepository"></param>
        /// <param name="locationFaultLineRepository"></param>
        public void ListenForClients(IEquipmentRepository equipmentRepository, IComtradeRepository comtradeRepository, ILocationFaultLineRepository locationFaultLineRepository, IPowerlineRepository powerlineRepository)
        {
            try
            {
                // If the port cannot be bound, for example because it is already in use, Start
                // throws and the outer catch logs it while Continue is still true, which ends the
                // thread.
                TcpListener.Start();

                while (Continue)
                {
                    // Clients are handled one at a time on this thread, so a new connection waits
                    // in the backlog until the current one is closed.
                    using (var client = TcpListener.AcceptTcpClient())
                    {
                        IPEndPoint remote;
                        try
                        {
                            remote = (IPEndPoint)client.Client.RemoteEndPoint;
                        }
                        catch (SocketException)
                        {
                            continue; // the peer left before its address was read; go on accepting
                        }
                        // Only the address is kept; the remote port is dropped.
                        var ip = $"{remote.Address}";

                        client.Close();
                        Logger.Info($"TcpClient closed for equipment: {ip}");
                    }
                }
            }
            catch(Exception ex)
            {
                if (Continue)
                { // only log when the listener fails while still running, not after Stop
                    Logger.Debug("Error binding port 22.");
                    Logger.ErrorException("Error listen for clients.", ex);
                }
            }
        }

        public void Stop()
        {
            // Must be cleared before stopping the listener so the exception from the interrupted
            // accept is treated as a shutdown and not logged.
            Continue = false;
            TcpListener.Stop();
        }
    }
}
