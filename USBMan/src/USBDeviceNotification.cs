using System;

namespace USBMan
{
    /// <summary>
    /// The device interface class whose arrivals USBMana is to be told about.
    /// </summary>
    public class USBDeviceNotification
    {
        public Guid ClassGuid { get; private set; }

        public USBDeviceNotification(Guid classGuid)
        {
            ClassGuid = classGuid;
        }
    }
}
