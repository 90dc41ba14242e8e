namespace Resources2
{
    /// <summary>
    /// The program's hidden strings. They are not decoded here: every key answers string.Empty.
    /// </summary>
    public static class StringTable
    {
        public static string GetString(int key)
        {
            return string.Empty;
        }
    }
}
