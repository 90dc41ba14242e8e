namespace DorveNor
{
    /// <summary>
    /// The status byte a printer answers to a set command.
    /// </summary>
    public enum SetKeyStatus
    {
        Success = 0,
        KeyError = 1,
        LengthError = 2,
        ValueError = 3
    }
}
