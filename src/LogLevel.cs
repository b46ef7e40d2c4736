namespace ClassTracker
{
    /// <summary>
    /// In rising order, so a level compares above every level it outranks.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error,
        Fatal
    }
}
