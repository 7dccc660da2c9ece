using EverDocCommons.Model.Enums;
using System.ServiceModel;
using System.Threading.Tasks;

namespace EverDocCommons.Contracts;

/// <summary>
/// WCF service contract for scanning operations with TWAIN 32 bit images.
/// </summary>
[ServiceContract]
public interface ITwainService
{
    /// <summary>
    /// Retrieves the current state of the Twain service.
    /// </summary>
    /// <returns>The current state of the service.</returns>
    [OperationContract]
    Task<TwainState> GetState();

        /// <summary>
        /// Lists all scanning sources that are available to the Twain subsystem.
        /// </summary>
        /// <returns>A result object, holding a collection of information about the 
        /// available scanning sources.</returns>
        [OperationContract]
    Task<ListScannersResult> ListScanners();

        /// <summary>
        /// Begins the TWAIN scanning process for the specified scanner. The consumer may 
        /// continue to poll the state of the service to determine the outcome of the scan, 
        /// where <see cref="GetState"/> returns a value of <c>
        /// <see cref="TwainState.DsTransferReady"/></c>,
        /// no additional operations should be performed until the service tranfers out of 
        /// this state.
        /// </summary>
        /// <param name="scannerId">The handle for the scanner as provided in the 
        /// <see cref="ListScannersResult"/>.</param>
        /// <param name="windowHandle">A parent window that will be interactive for the duration
        /// of the TWAIN scanning process.</param>
        /// <param name="outputDirectory">An optional path to process and output the images to
        /// a specific location.</param>
        /// <param name="fileFormat">Specifies the file format that the images created in the process will result in.</param>
        /// <returns>A result object, providing detail information on the scanning session.</returns>
        [OperationContract]
        Task<ScanPagesResult> ScanPages(int scannerId, nint windowHandle, string outputDirectory = null
            , ScanFileFormat fileFormat = ScanFileFormat.JPEG);

        /// <summary>
        /// Ends a scanning session for the client.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void EndSession();
}
