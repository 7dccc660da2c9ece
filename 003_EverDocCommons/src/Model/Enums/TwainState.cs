namespace EverDocCommons.Model.Enums;

/// <summary>
/// The various states of the twain service.
/// </summary>
public enum TwainState
{
    /// <summary>
    /// The service is not currently in a defined state.
    /// </summary>
    None,
    /// <summary>
    /// The Twain DSM module has not been loaded.
    /// </summary>
    DsmNotLoaded,
    /// <summary>
    /// The Twain DSM module has been loaded and is ready.
    /// </summary>
    DsmLoaded,
    /// <summary>
    /// The Twain DSM module has been opened and ready for queries
    /// or to open a data source. 
    /// </summary>
    DsmOpened,
    /// <summary>
    /// A data source is open and is ready to be configured.
    /// </summary>
    DsOpen,
    /// <summary>
    /// A data source has been enabled for transfer operations.
    /// </summary>
    DsEnabled,
    /// <summary>
    /// A data source is ready to transfer image details.
    /// </summary>
    DsTransferReady,
    /// <summary>
    /// The service has begun accepting transferred images from a
    /// scanning operation.
    /// </summary>
    DsTransferring
}
