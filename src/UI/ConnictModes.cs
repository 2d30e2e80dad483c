namespace D07.Client.UI
{
    /// <summary>
    /// Disable keeps an open connection from being written to when a file is loaded.
    /// </summary>
    public enum ConnictModes
    {
        Enable,
        Disable
    }
}
