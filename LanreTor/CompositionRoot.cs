/*
 * Builds what the program runs on, with no WPF type, so it also runs without a window: the
 * connection string from the database settings (the address, port, user and password that the
 * database dialog writes, and the database name, "WelreNix" unless set), the repositories wired to
 * each other, the Basic and Advanced fault location algorithms, the equipment service, the Modbus
 * server, the one pool manager (which polls from the start when its stored configuration says so)
 * and the listener for the devices. Stop ends the polling, the listener and the Modbus server.
 */
using Npgsql;
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;
using LanreTor.Domain.Service;
using WelreNix.Domain.Properties;

namespace LanreTor
{
    /// <summary>
    /// Each property is set once in the constructor, and MainWindow hands these same instances to
    /// its screens, so they all share one set of repositories and one pool manager.
    /// </summary>
    public class CompositionRoot
    {
        public ILocationFaultLineRepository LocationFaultLineRepository { get; }
        public IComtradeRepository ComtradeRepository { get; }
        public IEquipmentRepository EquipmentRepository { get; }
        public IInstallationRepository InstallationRepository { get; }
        public IContactRepository ContactRepository { get; }
        public IContactInstallationRepository ContactInstallationRepository { get; }
        public IAlarmRepository AlarmRepository { get; }
        public IMailConfigRepository MailConfigRepository { get; }
        public IEquipmentPoolManagerConfigRepository EquipmentPoolManagerConfigRepository { get; }
        public IAdvancedPowerLineParametersRepository AdvancedPowerLineParametersRepository { get; }
        public IPowerlineRepository PowerlineRepository { get; }
        public IFaultLocationRepository FaultLocationRepository { get; }
        public IFaultLocationAlgorithmRepository FaultLocationAlgorithmRepository { get; }
        public IRecordReportCollection RecordReportCollection { get; }
        public FaultLocationAlgorithm BasicAlgorithm { get; }
        public FaultLocationAlgorithm AdvancedAlgorithm { get; }
        public Domain.Service.Equipment EquipmentService { get; }
        public ServerModbusService ServerModbusService { get; }
        public PoolManager PoolManager { get; }
        public EquipmentListener EquipmentListener { get; }

        public CompositionRoot()
        {
            var settings = Settings.Default;
            // int.Parse throws on a port that is not a number, and the constructor then ends with
            // nothing built. With pooling off, each database connection opens its own server
            // connection; Timeout is the connect timeout in seconds.
            string connectionString = new NpgsqlConnectionStringBuilder
            {
                Host = settings.dataBaseIp,
                Port = int.Parse(settings.dataBasePort),
                Username = settings.dataBaseUser,
                Password = settings.dataBasePassword,
                Database = settings.dataBaseName,
                Pooling = false,
                Timeout = 60
            }.ConnectionString;

            // Each repository is built after those it takes in its constructor, so these lines
            // cannot be reordered freely.
            LocationFaultLineRepository = new Infrastructure.DAO.LocationFaultLine(connectionString);
            ComtradeRepository = new Infrastructure.DAO.Comtrade(LocationFaultLineRepository, connectionString);
            var equipmentRepository = new Infrastructure.DAO.Equipment(ComtradeRepository, connectionString);
            var installationRepository = new Infrastructure.DAO.Installation(connectionString);
            var contactRepository = new Infrastructure.DAO.Contact(connectionString);
            ContactInstallationRepository = new Infrastructure.DAO.ContactInstallation(installationRepository, contactRepository, equipmentRepository, connectionString);
            // Equipment and Installation need each other, and ContactInstallation needs both plus
            // Contact, so these links are set after construction through setters on the concrete
            // classes; that is why the three are held in locals until here. They are all set
            // before any repository is used.
            equipmentRepository.SetInstallationRepository(installationRepository);
            installationRepository.SetEquipmentRepository(equipmentRepository);
            installationRepository.SetContactInstallationRepository(ContactInstallationRepository);
            contactRepository.SetContactInstallationRepository(ContactInstallationRepository);
            EquipmentRepository = equipmentRepository;
            InstallationRepository = installationRepository;
            ContactRepository = contactRepository;
            AlarmRepository = new Infrastructure.DAO.Alarm(EquipmentRepository, connectionString);
            MailConfigRepository = new Infrastructure.DAO.MailConfig(connectionString);
            EquipmentPoolManagerConfigRepository = new Infrastructure.DAO.EquipmentPoolManagerConfig(connectionString);
            AdvancedPowerLineParametersRepository = new Infrastructure.DAO.AdvancedPowerLineParametersRepository(connectionString);
            PowerlineRepository = new Infrastructure.DAO.Powerline(EquipmentRepository, InstallationRepository, AdvancedPowerLineParametersRepository, connectionString);
            FaultLocationRepository = new Infrastructure.DAO.FaultLocationRepository(connectionString);
            FaultLocationAlgorithmRepository = new Infrastructure.DAO.FaultLocationAlgorithmRepository(connectionString);
            RecordReportCollection = new Infrastructure.RecordReportCollection(connectionString);
            // These two algorithm objects are the ones given to both the equipment service and the
            // pool manager, so both locate faults with the algorithms read here.
            BasicAlgorithm = FaultLocationAlgorithmRepository.GetBasicAlgorithm();
            AdvancedAlgorithm = FaultLocationAlgorithmRepository.GetAdvancedAlgorithm();

            EquipmentService = new Domain.Service.Equipment(ComtradeRepository, EquipmentRepository, PowerlineRepository, FaultLocationRepository,
                LocationFaultLineRepository, BasicAlgorithm, AdvancedAlgorithm);
            ServerModbusService = new ServerModbusService();
            // With true, the stored "start auto polling on init" setting decides whether polling starts.
            PoolManager = new PoolManager(MailConfigRepository, EquipmentRepository, ComtradeRepository, AlarmRepository, ContactInstallationRepository,
                EquipmentPoolManagerConfigRepository, ContactRepository, LocationFaultLineRepository, InstallationRepository, PowerlineRepository,
                FaultLocationRepository, EquipmentService, BasicAlgorithm, AdvancedAlgorithm, ServerModbusService, true);
            // Built after the pool manager, since it takes the pool manager and its
            // EquipmentDownloadRequest.
            EquipmentListener = new EquipmentListener(PoolManager, EquipmentRepository, ComtradeRepository, LocationFaultLineRepository,
                PoolManager.EquipmentDownloadRequest, PowerlineRepository, EquipmentService);
        }

        /// <summary>
        /// Stops polling first, and only when it runs, then the listener, then the Modbus server
        /// and its register update thread; MainWindow calls this once closing is confirmed.
        /// </summary>
        public void Stop()
        {
            if (PoolManager.AutoPollingEnabled)
            {
                PoolManager.StopLoop(PoolManager.EquipmentList);
            }
            EquipmentListener.Stop();
            ServerModbusService.Stop();
            ServerModbusService.StopUpdateRegisterThread();
        }
    }
}
