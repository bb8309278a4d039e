// Reader engine of the AI server, loaded by Program from AIDrarivelEngine.dll.
// It holds only what the server calls: the program's name and version. No reader device is driven here.
using System;

namespace Brimerel.DRARIVEL.AI.AIEngine
{
    public class AIReaderEngine : IAIEngine
    {
        /// <summary>
        /// Both values are stored as given; a null version makes GetDeviceIdentification throw when
        /// it calls ToString on it.
        /// </summary>
        public AIReaderEngine(string programName, Version programVersion)
        {
            ProgramName = programName;
            ProgramVersion = programVersion;
        }

        public string ProgramName { get; private set; }

        public Version ProgramVersion { get; private set; }
    }
}
