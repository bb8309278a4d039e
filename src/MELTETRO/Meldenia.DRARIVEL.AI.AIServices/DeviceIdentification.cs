/*
 * Data contract for the identification reply, carrying the server address, program name and
 * version, all as strings.
 */
using System.Runtime.Serialization;

namespace Brimerel.DRARIVEL.AI.AIServices
{
    [DataContract]
    public class DeviceIdentification
    {
        [DataMember]
        public string ServerURI { get; set; }

        [DataMember]
        public string ProgramName { get; set; }

        [DataMember]
        public string ProgramVersion { get; set; }
    }
}
