/*
 * Message carrying a connection state and a status text, with its Command fixed to DeviceStatus.
 */
namespace Velsalio
{
    public class SQGDeviceStatus : SQGMessage
    {
        public SQGDeviceStatus(string connection, string status)
        {
            Command = "DeviceStatus";
            Connection = connection;
            Status = status;
        }

        public string Connection { get; set; }
        public string Status { get; set; }
    }
}
