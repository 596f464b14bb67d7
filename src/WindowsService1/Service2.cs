using System;
using System.Configuration.Install;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.ComponentModel;

namespace WindowsService1
{
    /// <summary>
    /// Service host: starts the pipe client, runs the ten-minute settings sync and the hourly
    /// checkup, and forwards custom control codes to AppState.
    /// </summary>
    public class Service2 : System.ServiceProcess.ServiceBase
    {
        private Timer _timer, _timerH;
        private ProjectInstaller projectInstaller1;
        private System.ComponentModel.IContainer components = null;
        public Service2()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The timers are created only after PipeClient.Start completes. A due time of 0 runs both
        /// at once, then every 600000 ms (10 min) and 3600000 ms (1 h).
        /// </summary>
        protected override async void OnStart(string[] args)
        {
           await WinUtils.PipeClient.Start();
          // Callbacks are async lambdas, so a tick can begin while the previous one is still
          // awaiting.
          _timer = new Timer((async e => await TimerElapsed()), null, 0, 600000);
          _timerH = new Timer((async e => await TimerElapsedH()), null, 0, 3600000);
        }
        protected override void OnStop()
        {
            Log.Info("Will stop the Windows Service");
            // This stops future ticks, but a callback already running carries on.
            _timer?.Change(Timeout.Infinite, Timeout.Infinite);
            _timerH?.Change(Timeout.Infinite, Timeout.Infinite);
            WinUtils.PipeClient.FinishComm();

        }
        /// <summary>
        /// Only codes 128 to 255 reach a service as custom commands. Codes not listed are ignored.
        /// </summary>
        protected override void OnCustomCommand(int command)
        {
            switch (command)
            {
                case 128:
                    Log.Info("Will go to disarm mode..");
                    AppState.WillDisarm();
                    break;
                case 129:
                    Log.Info("Will Arm Again..");
                    AppState.WillArm();
                    break;
                case 130:
                    Log.Info("Touch Detection");
                    AppState.GoTouchedMode();
                    break;
                case 140:
                    Log.Info("Will Go To Idle...");
                    AppState.BackToIdle();
                    break;
                case 150:
                    Log.Info("Electron app is starting...");
                    AppState.OnStart();
                    break;
                case 170:
                    Log.Info("App is ready to display campaigns...");
                    AppState.OnReady();
                    break;
                case 160:
                    AppState.OnElectronAppExit();
                    break;
                case 200:
                    AppState.OnUninstall();
                    break;
            }
            
        }

        private async System.Threading.Tasks.Task TimerElapsed()
        {
            Log.Info("Executing scheduled now at: " + DateTime.Now.ToString());

            await SyncPositionInfo();
        }
        private async Task TimerElapsedH()
        {
            await AppState.EveryHourCheckup();
        }
        /// <summary>
        /// The position, location ID and location key must all be non-blank. Any missing value or
        /// null response is logged and gives false.
        /// </summary>
        private async Task<bool> SyncPositionInfo()
        {
            try
            {
                Configuration Config = GetJson.GetClientConfiguration() ?? throw new Exception("SyncPosition: Client configuration is null");
                Device DeviceConfig = Config.Device ?? throw new Exception("SyncPosition: Client Device Configuration is null");

                if (!string.IsNullOrWhiteSpace(DeviceConfig.Position) && !string.IsNullOrWhiteSpace(DeviceConfig.LocationID) && !string.IsNullOrWhiteSpace(DeviceConfig.LocationKey))
                {
                    smApi smApi = new smApi();
                    var positionInfo = await smApi.PositionInfoAsync(DeviceConfig.LocationID, DeviceConfig.LocationKey, DeviceConfig.Position) ?? throw new Exception("Position info API requested is null...");

                    if (positionInfo.Display != null)
                    {
                        // Update is not awaited, so this method returns true before the DNS change
                        // is applied or fails.
                        DnsConfig.Update(positionInfo.Display);
                    }
                }
                else
                {
                    throw new Exception("SyncPosition: Client Device Configuration is missing");
                }

                return true;
            }
            catch (Exception Ex)
            {
                Log.Info(Ex.Message);
                return false;
            }
        }
        private void projectInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.projectInstaller1 = new WindowsService1.ProjectInstaller();
            // 
            // projectInstaller1
            // 
            this.projectInstaller1.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.projectInstaller1_AfterInstall);
            // 
            // Service1
            // 
            this.ServiceName = "Service1";
        }
    }
}
