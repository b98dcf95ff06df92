namespace LanreTor.Useful.Enum
{
    /// <summary>
    /// Outcome of an SSH operation (SSHConnection).
    /// </summary>
    public enum Result
    {
        Success,
        Failure
    }
}
