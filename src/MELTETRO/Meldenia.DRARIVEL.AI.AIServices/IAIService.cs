/*
 * WCF contract with one operation that returns the DeviceIdentification reply.
 */
using System.ServiceModel;

namespace Brimerel.DRARIVEL.AI.AIServices
{
    [ServiceContract]
    public interface IAIService
    {
        [OperationContract]
        DeviceIdentification GetDeviceIdentification();
    }
}
