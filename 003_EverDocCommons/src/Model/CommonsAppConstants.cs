namespace EverDocCommons.Model;

/// <summary>
/// Shared by the settings defaults and the bridge service contract, so the host and its clients
/// agree on these values.
/// </summary>
public static class CommonsAppConstants
{
    /// <summary>
    /// Starting width of the main content pane when no saved value exists.
    /// </summary>
    public const int DefaultWidth = 238;

    /// <summary>
    /// Default queue polling interval, in seconds.
    /// </summary>
    public const int MinimumInterval = 30;

    /// <summary>
    /// The endpoint address for the twain service.
    /// </summary>
    public const string TwainServiceEndpointAddress = "net.pipe://localhost/TwainService";

    /// <summary>
    /// The name of the mutex for the twain service.
    /// </summary>
    public const string TwainServiceMutexName = @"Global\EverDocTwain32Bridge";
}
