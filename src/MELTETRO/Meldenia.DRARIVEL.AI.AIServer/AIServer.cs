using System;
using System.Threading;
using System.Threading.Tasks;
using Brimerel.DRARIVEL.AI.AIServices;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using Brimerel.DRARIVEL.AI.AIEngine;
using System.ComponentModel;
using System.ServiceProcess;

namespace Brimerel.DRARIVEL.AI.AIServer
{
    /// <summary>
    /// Windows service wrapper. The WCF host runs on a background task, and the service-control
    /// thread returns right away.
    /// </summary>
    public class AIServer : ServiceBase
    {
        public AIServer(BaseAIService service)
        {
            InitializeComponent();
            _service = service;
        }

        protected override void OnStart(string[] args)
        {
            // Set the tracking variable to signal the service is running
            _serviceRunning = true;

            // Start the service asynchrounously; if the host fails, its exception ends the service
            // as an unhandled exception, written to the log as in console mode
            Task.Run(() =>
            {
                // Task.Run unwraps the async Task, so a fault inside RunAIService reaches the
                // OnlyOnFaulted continuation.
                return RunAIService();
            }).ContinueWith(t => new Thread(() => { throw t.Exception; }).Start(), TaskContinuationOptions.OnlyOnFaulted);
        }

        protected override void OnStop()
        {
            // Set the tracking variable to signal the service should stop
            _serviceRunning = false;
        }


        private async Task RunAIService()
        {
            using (var aiServiceHost = new ServiceHost(_service))
            {
                // Define the service endpoint to be used to access the Automation Interface
                Helpers.LaunchService(aiServiceHost, this._service);

                // Open the service
                aiServiceHost.Open();

                // Polls once a second, so a stop takes up to about a second. Leaving the using
                // block then closes the host.
                while (_serviceRunning)
                    // Keep the service open while the _serviceRunning flag is true
                    await Task.Delay(1000);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "AIServer";
            this.CanHandlePowerEvent = true;
            this.CanHandleSessionChangeEvent = true;
            this.CanPauseAndContinue = true;
            this.CanShutdown = true;
            this.CanStop = true;
        }

        private BaseAIService _service;
        /// <summary>
        /// Static, so one stop flag is shared by every AIServer instance in the process.
        /// </summary>
        private static bool _serviceRunning;

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;

        #endregion
    }
}
