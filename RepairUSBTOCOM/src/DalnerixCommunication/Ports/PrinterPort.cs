namespace DalnerixCommunication.Ports
{
    /// <summary>
    /// 打印端口类别
    /// </summary>
    public enum PrinterPort
    {
        USB
    }
}
