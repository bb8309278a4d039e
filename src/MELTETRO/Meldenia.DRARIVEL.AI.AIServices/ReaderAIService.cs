/*
 * Identification service that appends a timestamped line to a log file before each identification
 * reply.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Xml;
using Brimerel.DRARIVEL.AI.AIEngine;

namespace Brimerel.DRARIVEL.AI.AIServices
{
    /// <summary>
    /// One instance serves every call, as ServiceHost requires when it is given an object, so a URI
    /// set once applies to every reply.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ReaderAIService : BaseAIService
    {
        private readonly string _logPath;

        public ReaderAIService(IAIEngine engine, string logPath) : base(engine)
        {
            _logPath = logPath;
        }

        public override DeviceIdentification GetDeviceIdentification()
        {
            Log("GetDeviceIdentification");
            return base.GetDeviceIdentification();
        }

        private void Log(string call)
        {
            // If the log file's folder does not exist, the call is not logged and no error is
            // raised.
            if (Directory.Exists(Path.GetDirectoryName(_logPath)))
            {
                // The UTC time is converted to local time and written with its offset, followed by
                // the call name, one line per call.
                File.AppendAllText(_logPath,
                    XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Local) + " " + call + Environment.NewLine);
            }
        }
    }
}
