namespace DeviceModels
{
    /// <summary>
    /// One USB registry entry that Main.GetOpenedCOM found: its friendly name and its port name.
    /// </summary>
    public class DeviceEntry
    {
        private string friendlyName;
        private string portName;

        public void RDUgpZZIq(string value)
        {
            friendlyName = value;
        }

        public void QX6YsGRUv(string value)
        {
            portName = value;
        }

        public string fpBRtYr0v()
        {
            return friendlyName;
        }

        public string vjtAKZy2C()
        {
            return portName;
        }
    }
}
