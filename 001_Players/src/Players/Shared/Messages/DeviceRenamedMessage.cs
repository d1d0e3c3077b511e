/*
 * An MvvmLight message carrying a device's new name, which is set once in the constructor.
 */
namespace Players.Shared.Messages
{
    using GalaSoft.MvvmLight.Messaging;
    public class DeviceRenamedMessage : MessageBase
    {
        public string DeviceName { get; }
        public DeviceRenamedMessage (string deviceName)
        {
            DeviceName = deviceName;
        }
    }
}
