/// <summary>
/// The texts and constants used as <c>Resources.X</c> by the library.
/// </summary>
internal static class Resources
{
    //
    // NodeMap: feature description URLs ("Local:name.xml;address;length", "file:///path/name.xml", "http://...")
    //

    /// <summary>The scheme of a description in the memory of the port (compared lowercased).</summary>
    internal const string LocalScheme = "local:";

    /// <summary>The scheme of a description in a file.</summary>
    internal const string FileScheme = "file:";

    /// <summary>The scheme of a description on the web (not read).</summary>
    internal const string HttpScheme = "http:";

    /// <summary>The extension of an uncompressed description.</summary>
    internal const string Xml = "xml";

    /// <summary>The extension of a zipped description.</summary>
    internal const string Zip = "zip";

    /// <summary>The start of the host part of a file URL ("file:///abs/path" keeps "/abs/path").</summary>
    internal const string HostPrefix = "//";

    /// <summary>The DOS path separator.</summary>
    internal const string Backslash = "\\";

    /// <summary>The path separator replacing <see cref="Backslash"/>.</summary>
    internal const string Slash = "/";

    /// <summary>The drive letter separator replacing the '|' of "C|".</summary>
    internal const string DriveSeparator = ":";

    /// <summary>The separator of the qualified node names ("Std::Width").</summary>
    internal const string NodeNameSeparator = "::";

    //
    // NodeMap: function names (logged calls and error contexts)
    //

    internal const string CreateDevicesFunc = "NodeMap.CreateNodes";

    /// <summary>
    /// The values from here to GetTlUrlFunc are the call names and contexts written to the log;
    /// several names differ from their text, so search a log by the quoted value, not by the
    /// constant's name.
    /// </summary>
    internal const string DisposeWithFlagFunc = "NodeMap.Dispose";

    internal const string ReadConfigurationFunc = "NodeMap.ReadConfiguration";

    /// <summary>
    /// Logs as NodeMap.GetPortName, whatever the constant's name suggests.
    /// </summary>
    internal const string RetrieveDescriptionFunc = "NodeMap.GetPortName";

    /// <summary>
    /// Logs as NodeMap.GetDescriptionUrls.
    /// </summary>
    internal const string RetrieveInterfaceIDsFunc = "NodeMap.GetDescriptionUrls";

    internal const string GenTLRegisterWriteLocalFunc = "NodeMap.WriteRegister";

    /// <summary>
    /// This and the next four hold the names of GenTL producer exports, as they would appear in
    /// error lines.
    /// </summary>
    internal const string ReadFillFunc = "GCReadPort";

    internal const string ProducerPortInfoFunc = "GCGetPortInfo";

    internal const string NumberOfUrlsFunc = "GCGetNumPortURLs";

    internal const string UrlInfoTlFunc = "GCGetPortURLInfo";

    /// <summary>
    /// GCGetPortURL yields the list that TextConstants.UrlSeparators splits at NUL characters.
    /// </summary>
    internal const string GetTlUrlFunc = "GCGetPortURL";

    //
    // NodeMap: messages
    //

    internal const string HandleBufferDetached = "Detaching buffer {0} from the node map";

    /// <summary>
    /// A composite format with {0} for the buffer, like HandleBufferDetached; through
    /// CGlobals.LogFormat, a {0} with no argument formats as empty instead of throwing, because
    /// SafeFormat pads the arguments with ten nulls.
    /// </summary>
    internal const string HandleBufferAnnounced = "Attaching buffer {0} to the node map";

    internal const string Length = "Length: ";

    /// <summary>
    /// Opens a quote that WhenParsingTheBaseAddress closes, giving e.g. "Invalid argument 'x1' when
    /// parsing the base address" for the address part of a "Local:name.xml;address;length" URL.
    /// </summary>
    internal const string InvalidArgument = "Invalid argument '";

    internal const string WhenParsingTheBaseAddress = "' when parsing the base address";

    /// <summary>
    /// Opens a quote around a node name that CannotBeParsed closes.
    /// </summary>
    internal const string GenTLInterfaceInternalError = "GenTL interface internal error: the node '";

    internal const string CannotBeParsed = "' cannot be parsed";

    /// <summary>
    /// Opens a quote around the port node name that ConnectPortFailedSuffix closes.
    /// </summary>
    internal const string CannotOpenIfDevicePortIfFunctionFailed = "Connecting the port node '";

    internal const string ConnectPortFailedSuffix = "'";

    /// <summary>
    /// {0} takes the port, {1} the node.
    /// </summary>
    internal const string OpenedDevicePortTemplate = "Connected port {0} to the node {1}";

    internal const string FreeingTheProducerPortInstanceFailed = "Freeing the producer port instance";

    /// <summary>
    /// Goes before a URL, with EllipsisCharacter after it.
    /// </summary>
    internal const string Entering = "Processing the description URL ";

    internal const string EllipsisCharacter = "...";

    internal const string IgnoringTheUnfathomableSource = "Ignoring the unfathomable source ";

    /// <summary>
    /// {0} takes the size that was rejected.
    /// </summary>
    internal const string SizeWasSpecifiedIncorrectly = "The size was specified incorrectly: {0}";

    /// <summary>
    /// Same text as ReadFillFunc, so lines built from either one read as GCReadPort.
    /// </summary>
    internal const string DeviceRegisterReadFailed = "GCReadPort";

    internal const string XmlFailedToRead = "Failed to read the XML file ";

    /// <summary>
    /// Its text concerns a description on the web, the HttpScheme case, despite the constant's
    /// name.
    /// </summary>
    internal const string XmlPointedToLocalMemory = "Skipping the description on the web ";

    /// <summary>
    /// Passed as the context of CGlobals.LogError, a text like this leads the line, e.g.
    /// "Retrieving the port information: GCGetPortInfo failed: &lt;error name&gt; (&lt;code&gt;)".
    /// </summary>
    internal const string CreateNodeMapFailed = "Creating the node map from the description";

    internal const string TLConfigurationInformationRetrievalFailed = "Retrieving the port information";

    /// <summary>
    /// Opens a quote around the port name that Template2 closes.
    /// </summary>
    internal const string FoundProducerPropertyTemplate1 = "Found the port name '";

    internal const string Template2 = "'";

    /// <summary>
    /// {0} takes the count.
    /// </summary>
    internal const string TLConfigurationCount = "Number of description URLs: {0}";

    /// <summary>
    /// {0} takes the URL's index, {1} the URL.
    /// </summary>
    internal const string FoundTheInterfaceUrlTemplate = "Found the description URL {0}: {1}";

    internal const string FailedToRetrieveTheNumberOfUrLs = "Retrieving the number of description URLs";

    internal const string FoundTheInterfaceUrlsTemplate = "Found the description URLs: {0}";

    internal const string TLInformationRetrievalFailed = "Retrieving the description URL";

    //
    // GenApiPortAdapter
    //

    internal const string GenTLPortAdapterCallingPGCReadPortWithHandle0Address1 = "Calling GCReadPort with handle {0}, address 0x{1:X}";

    /// <summary>
    /// {1:X} prints the address in uppercase hex after the literal 0x, so an address of 4096 logs
    /// as 0x1000.
    /// </summary>
    internal const string GenTLPortAdapterCallingPGCWritePortWithHandle0Address1 = "Calling GCWritePort with handle {0}, address 0x{1:X}";

    internal const string GenTLPortAdapterUnhandledExceptionCallingPGCReadPort = "GenApiPortAdapter.ReadBlock: unhandled exception calling GCReadPort";

    internal const string GenTLPortAdapterUnhandledExceptionCallingPGCWritePort = "GenApiPortAdapter.WriteBlock: unhandled exception calling GCWritePort";

    /// <summary>
    /// {0:X} takes the address in hex, {1} the status.
    /// </summary>
    internal const string GenTLPortAdapterReadPortFailedAtAddress0Status1 = "GCReadPort failed at address 0x{0:X}: {1}";

    internal const string GenTLPortAdapterWritePortFailedAtAddress0Status1 = "GCWritePort failed at address 0x{0:X}: {1}";

    //
    // System
    //

    internal const string LibraryLoad = "Cannot load the GenTL producer {0}";

    /// <summary>
    /// {0} takes what was searched.
    /// </summary>
    internal const string FindNoFeatures = "No features found in {0}";

    //
    // Interface
    //

    internal const string TLGetInterfaceInfoFunc = "TLGetInterfaceInfo";

    /// <summary>
    /// Function names and Interface.X contexts from here on pair up for CGlobals.LogError, which
    /// writes the context first, then the function.
    /// </summary>
    internal const string InterfaceGetDisplayNameContext = "Interface.GetDisplayName";

    internal const string InterfaceDisplayNameTemplate = "Interface DisplayName: {0}";

    internal const string InterfaceGetTLTypeContext = "Interface.GetTLType";

    internal const string InterfaceTLTypeTemplate = "Interface TLType: {0}";

    internal const string ClosingInterface = "Closing interface ";

    internal const string IFCloseFunc = "IFClose";

    internal const string InterfaceCloseContext = "Interface.Close";

    internal const string InterfaceClosed = "Interface closed: ";

    internal const string OpeningInterface = "Opening interface ";

    internal const string TLOpenInterfaceFunc = "TLOpenInterface";

    internal const string InterfaceOpenContext = "Interface.Open";

    /// <summary>
    /// {0} takes the interface, {1} its handle.
    /// </summary>
    internal const string InterfaceOpenedTemplate = "Interface {0} opened, handle {1}";

    /// <summary>
    /// A lowercase phrase that fits inside a sentence, such as a {0} slot.
    /// </summary>
    internal const string InterfaceModule = "the interface module";

    internal const string InterfaceOpened = "Interface opened: ";

    internal const string IFUpdateDeviceListFunc = "IFUpdateDeviceList";

    internal const string InterfaceUpdateDevicesContext = "Interface.UpdateDevices";

    internal const string IFGetNumDevicesFunc = "IFGetNumDevices";

    /// <summary>
    /// {0} takes the interface, {1} the device count, {2} whether the list changed.
    /// </summary>
    internal const string DevicesFoundTemplate = "Interface {0}: {1} device(s) found, list changed: {2}";

    internal const string IFGetDeviceIDFunc = "IFGetDeviceID";

    internal const string DeviceIdTemplate = "Device {0}: {1}";
}
