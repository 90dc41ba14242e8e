namespace DeviceModels
{
    /// <summary>
    /// One USB registry entry that Main.GetOpenedCOM found: its friendly name and its port name.
    /// </summary>
    public class DeviceEntry
    {
        private string friendlyName;
        private string portName;

        public void SetFriendlyName(string value)
        {
            friendlyName = value;
        }

        public void SetPortName(string value)
        {
            portName = value;
        }

        public string GetFriendlyName()
        {
            return friendlyName;
        }

        public string GetPortName()
        {
            return portName;
        }
    }
}
