/*
 * Builds the identification reply from the engine's name and version plus a server address that is
 * stored separately. SetServerURI must run before GetDeviceIdentification, or ServerURI comes back
 * null.
 */
using Brimerel.DRARIVEL.AI.AIEngine;

namespace Brimerel.DRARIVEL.AI.AIServices
{
    public abstract class BaseAIService : IAIService
    {
        private readonly IAIEngine _engine;
        private string _serverURI;

        protected BaseAIService(IAIEngine engine)
        {
            _engine = engine;
        }

        public void SetServerURI(string uri)
        {
            _serverURI = uri;
        }

        public virtual DeviceIdentification GetDeviceIdentification()
        {
            return new DeviceIdentification
            {
                ServerURI = _serverURI,
                ProgramName = _engine.ProgramName,
                ProgramVersion = _engine.ProgramVersion.ToString()
            };
        }
    }
}
