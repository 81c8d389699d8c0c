/*
 * Message announcing a device model and serial, with its Command set to DeviceInfo.
 */
namespace Velsalio
{
    public class SQGDeviceInfo : SQGMessage
    {
        public SQGDeviceInfo(string model, string serial)
        {
            Command = "DeviceInfo";
            Model = model;
            Serial = serial;
        }

        public string Model { get; set; }
        public string Serial { get; set; }
    }
}
