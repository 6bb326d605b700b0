#pragma warning disable CS3021 // Type or member does not need a CLSCompliant attribute because the assembly does not have a CLSCompliant attribute
using EvvoVik;

/// <summary>
/// This class implements the feature node map of a GenTL port.
/// </summary>
internal sealed class NodeMap : System.IDisposable
{
	/// <summary>
	/// The GenTL function dictionary.
	/// </summary>
	internal GenTlProducer Api;

	/// <summary>
	/// The GenTL port handle.
	/// </summary>
	internal System.IntPtr Handle;

	/// <summary>
	/// This constructor initializes the object with the default values.
	/// </summary>
	internal NodeMap(System.IntPtr handle, GenTlProducer api)
	{
		// Initializes the members.
		Handle = handle;
		Api = api;
		// All fields are set before ReadConfiguration and CreateNodes run, because both read them.
		nodeMapHandle = default(NodeMapHandle);
		nodes = new System.Collections.Generic.List<FeatureNode>();
		nodeDictionary = new System.Collections.Generic.Dictionary<string, FeatureNode>();
		portAdapter = null;
		attachedBuffer = null;
		canAttachBuffers = false;
		XmlDescription = null;

		// Reads the feature description.
		if ((ReadConfiguration()))
		{
			CreateNodes();
		}
	}

	/// <summary>
	/// The destructor for the object.
	/// </summary>
	~NodeMap()
	{
		// The finalizer only destroys the native node map. Managed members are left alone.
		Dispose(false);
	}

	/// <summary>
	/// The list of nodes found in the node map.
	/// </summary>
	/// <value>A list of FeatureNode objects.</value>
	public System.Collections.Generic.List<FeatureNode> Constants
	{
		get
		{
			return nodes;
		}
	}

	/// <summary>
	/// The dictionary of nodes found in the node map.
	/// </summary>
	/// <value>A dictionary of FeatureNode objects with node names as keys.</value>
	public System.Collections.Generic.Dictionary<string, FeatureNode> NodesByName
	{
		get
		{
			return nodeDictionary;
		}
	}

	/// <summary>
	/// The description text of the node map.
	/// </summary>
	private string xmlDescription;

	/// <summary>
	/// The description text of the node map.
	/// </summary>
	/// <value>The description text.</value>
	public string XmlDescription
	{
		get { return xmlDescription; }
		private set { xmlDescription = value; }
	}

	/// <summary>
	/// Attaches <paramref name="buffer"/> to the node map, releasing the buffer attached before.
	/// </summary>
	public void AttachBuffer(Buffer buffer)
	{
		// Attaching and detaching are serialized on the instance. Dispose detaches through this
		// method so it takes the same lock.
		lock (this)
		{
			if (attachedBuffer != null)
			{
				// The previous buffer is always detached first, even when the new buffer is null
				// or cannot be attached. Passing null therefore only detaches.
				Globals.LogMessage(string.Format(Resources.HandleBufferDetached, attachedBuffer.Handle));
				attachedBuffer.UnregisterHandler(this);
				attachedBuffer = null;
				GenApiNative.DetachBuffer(nodeMapHandle);
			}

			if ((null == buffer))
			{
				return;
			}

			// This is true only when CreateNodes found a port node with a chunk ID.
			if (!canAttachBuffers)
			{
				return;
			}

			var bufferInfo = buffer.ReadParts();

			// Buffers without parts are not attached, and the previous buffer is already detached
			// at this point.
			if (bufferInfo == null || bufferInfo.Elements.Length == 0)
			{
				return;
			}

			Globals.LogMessage(string.Format(Resources.HandleBufferAnnounced, buffer.Handle));

			GenApiNative.AttachBuffer(nodeMapHandle, bufferInfo, buffer.MemoryPointer);

			// The handler and the field are set only after the native attach call.
			buffer.RegisterHandler(this);
			attachedBuffer = buffer;
		}
	}

	/// <summary>
	/// This function writes <paramref name="data"/> to a register of the node map.
	/// </summary>
	/// <param name="address">The base address to copy the data.</param>
	/// <param name="data">The data to copy.</param>
	public void WriteRegister(string address, byte[] data)
	{
		// A null data array is logged with length 0 and writes nothing.
		Globals.LogCall(Resources.GenTLRegisterWriteLocalFunc, new object[] { Handle, address, Resources.Length + ((null == data) ? 0 : data.Length).ToString() });

		if ((null == data))
		{
			return;
		}

		ulong nAddress;

		// The address must be hexadecimal without a "0x" prefix: "1F00" gives 7936, and "0x1F00"
		// fails and is only logged.
		if (!System.UInt64.TryParse(address, System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out nAddress))
		{
			Globals.LogMessage(Resources.InvalidArgument + address + Resources.WhenParsingTheBaseAddress);
			return;
		}

		// update the register.
		GenApiNative.WriteRegister(nodeMapHandle, data, nAddress);
	}

	/// <summary>
	/// Frees all resource used by the object.
	/// </summary>
	/// <remarks>
	/// This class implements the interface <see cref="System.IDisposable"/> interface.
	/// </remarks>
	public void Dispose()
	{
		Dispose(true);
		System.GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Instantiate the nodes.
	/// </summary>
	private void CreateNodes()
	{
		Globals.LogCall(Resources.CreateDevicesFunc, new object[] { Handle });

		try
		{
			// Reads the node names
			var names = GenApiNative.GetNodeNames(nodeMapHandle);

			// Every connected port node receives this same GenTL port handle.
			var pi = new PortHandle() { Handle = Handle };

			// Read once before the loop. It is empty on any failure, and empty means no port is
			// selected by name.
			var portName = GetPortName();

			foreach (var id in names)
			{
				// Creates a node object.
				var nodeName = id;

				// Everything up to and including the first "::" is removed, so "Std::Width" looks
				// up "Width". The dictionary key stays the original id.
				if (nodeName.Contains(NodePrefix))
				{
					nodeName = nodeName.Substring(nodeName.IndexOf(NodePrefix) + NodePrefix.Length);
				}

				var nodeHandle = GenApiNative.GetNode(nodeMapHandle, nodeName);

				if ((System.IntPtr.Zero == nodeHandle.Handle))
				{
					// The exception is caught below and stops the loop. Nodes added before it stay
					// in the lists.
					throw new System.Exception(Resources.GenTLInterfaceInternalError + nodeName + Resources.CannotBeParsed);
				}

				var node = new FeatureNode(nodeHandle, id, this);

				// Nodes with principal interface 11 never enter the node lists. They are either
				// skipped or connected to the port.
				if (node.GetPrincipalInterface() == 11)
				{
				    // Without a port name, chunk ports enable buffer attachment and event ports
				    // are skipped. Any other such node is connected.
				    if (string.IsNullOrEmpty(portName))
				    {
				        if (!string.IsNullOrEmpty(node.GetChunkId()))
				        {
				            canAttachBuffers = true;
				        
				            continue;
				        }

				        if (!string.IsNullOrEmpty(node.GetEventId()))
				        {
				            continue;
				        }
				    }
				    else
				    {
				        // With a port name, only the node of that name is connected. Other nodes
				        // with a chunk ID only enable buffer attachment.
				        if (portName != node.Name)
				        {
				            if (string.IsNullOrEmpty(node.GetChunkId()))
				            {
				                continue;
				            }
				            canAttachBuffers = true;

				            continue;
				        }
				    }

					// One adapter is created lazily and shared by every connected node. The field
					// keeps the delegates handed to native code reachable.
					if (portAdapter == null)
					{
						portAdapter = new GenApiPortAdapter(Handle, Api);
					}

					// Connects the port to the node.
					var connectError = GenApiNative.NodeMapConnectPort(nodeMapHandle, nodeName, pi, portAdapter.Reader, portAdapter.Writer, portAdapter.AccessModeGetter);

					// A failed connection is only logged, and the remaining nodes are still
					// processed.
					if (connectError != GenApiStatus.Success)
					{
						Globals.LogError(connectError, Resources.CannotOpenIfDevicePortIfFunctionFailed + nodeName + Resources.ConnectPortFailedSuffix, Resources.CreateDevicesFunc);
					}
					else
					{
						Globals.LogMessage(string.Format(Resources.OpenedDevicePortTemplate, pi.Handle, nodeName));
					}
				}
				else if (FeatureKind.Unknown != node.Kind)
				{
					Constants.Add(node);
					// A duplicate id replaces the dictionary entry, while the list keeps both
					// nodes.
					NodesByName[id] = node;
				}
			}
		}
		catch (System.Exception e)
		{
			Globals.LogException(e, Resources.CreateDevicesFunc);
		}
	}

	/// <summary>
	/// Frees the object resource.
	/// </summary>
	/// <param name="disposing">If set to <c>true</c>, resources managed by the object are also released.</param>
	private void Dispose(bool disposing)
	{
		if (disposing)
		{
            if (attachedBuffer != null)
            {
                AttachBuffer(null);
            }

            // Releases the port adapter.
            if (portAdapter != null)
			{
				portAdapter = null;
			}

			// Frees the nodes.

			foreach (var node in Constants) {node.Dispose();}

			Api = null;

			Constants.Clear();
		}

		// Destroys the native node map (if any).
		if (nodeMapHandle.Handle != System.IntPtr.Zero)
		{
			try
			{
				var genApiError = GenApiNative.DestroyNodeMap(nodeMapHandle);

				if (genApiError != GenApiStatus.Success)
				{
					Globals.LogError(genApiError, Resources.FreeingTheProducerPortInstanceFailed, Resources.DisposeWithFlagFunc);
				}
				// The finally block clears the handle on success, on error status and on
				// exception, so destruction is attempted only once.
				return;
			}
			catch (System.Exception e)
			{
				Globals.LogException(e, Resources.DisposeWithFlagFunc);
				return;
			}
			finally
			{
				nodeMapHandle.Handle = System.IntPtr.Zero;
			}
		}
	}

	/// <summary>
	/// Reads the feature description from the locations given by the port.
	/// </summary>
	private unsafe bool ReadConfiguration()
	{
		Globals.LogCall(Resources.ReadConfigurationFunc, new object[] { Handle });

		try
		{
			var addresses = GetDescriptionUrls();

			// With no URLs there is no node map, and the constructor skips CreateNodes.
			if (0 == addresses.Count)
			{
				return false;
			}

			// URLs are tried in order and the first one that yields a node map wins. Read or parse
			// problems move on to the next URL, but a failed node map creation returns false at
			// once.
			for (int ii = 0; ii < addresses.Count; ii++)
			{
				var source = addresses[ii];

				// Do not process items which are not set.
				if (string.IsNullOrEmpty(source))
				{
					continue;
				}

				// The lowercased copy is used only for the scheme test. The parsers receive the
				// original text.
				var type = source.ToLowerInvariant();

				Globals.LogMessage(Resources.Entering + source + Resources.EllipsisCharacter);

				// read the file from producer port.
				byte[] bytes;
				string ext;

				if (type.StartsWith(Resources.LocalScheme))
				{
					// gets the raw resource.
					ulong address, nLength;

					// For example, "local:Dev.zip;1000;2A0" gives extension "zip", address 0x1000
					// (4096) and length 0x2A0 (672 bytes).
					if (!ParseRaw(source, out ext, out address, out nLength))
					{
						Globals.LogMessage(Resources.IgnoringTheUnfathomableSource + source + Resources.EllipsisCharacter);
						continue;
					}

					// nLength is unsigned, so only zero reaches this branch.
					if (nLength <= 0)
					{
						Globals.LogMessage(string.Format(Resources.SizeWasSpecifiedIncorrectly, nLength));
						continue;
					}

					// allocates a buffer for the data.
					bytes = new byte[(int)nLength];

					// read the data.
					System.UIntPtr nSize = (System.UIntPtr)nLength;

					// The array stays pinned while the producer writes into it.
					fixed (byte* ptrBuffer = bytes)
					{
						Globals.LogCall(Resources.ReadFillFunc, new object[] { Handle, address });

						ErrorCode error = Api.ReadPort(Handle, address, (System.IntPtr)ptrBuffer, ref nSize);

						if (ErrorCode.None != error)
						{
							Globals.LogError(error, Resources.DeviceRegisterReadFailed, Resources.ReadConfigurationFunc);
							continue;
						}
					}
				}
				else if (type.StartsWith(Resources.FileScheme))
				{
					string filePath;

					// gets the file path.
					if (!Parse(source, out filePath, out ext))
					{
						Globals.LogMessage(Resources.IgnoringTheUnfathomableSource + source + Resources.EllipsisCharacter);
						continue;
					}

					// read the file.
					try
					{				
					    // Any read error is caught, logged, and the next URL is tried.
					    bytes = System.IO.File.ReadAllBytes(filePath);
					}
					catch
					{
						Globals.LogMessage(Resources.XmlFailedToRead + filePath + Resources.EllipsisCharacter);
						continue;
					}
				}
				else if (type.StartsWith(Resources.HttpScheme))
				{
					// Web URLs are logged and never read.
					Globals.LogMessage(Resources.XmlPointedToLocalMemory + type + Resources.EllipsisCharacter);
					continue;
				}
				else
				{
					Globals.LogMessage(Resources.IgnoringTheUnfathomableSource + type + Resources.EllipsisCharacter);
					continue;
				}

				bool compressed = false;

				// The extension is the last three characters of the name. Anything other than zip
				// or xml falls through to the next URL.
				if (ext == Resources.Zip)
				{
				    if (Globals.TraceDetailed)
				    {
				        // The logger receives its own copy of the bytes.
				        var t = new byte[bytes.Length];
				        bytes.CopyTo(t, 0);
				        Globals.LogBinaryCall(ext, t);
				        compressed = true;
				    }

					fixed (byte* ptrBuffer = bytes)
					{
						// The zipped description is passed with its full length and Switch.On. The
						// XML branch below uses Switch.Off.
						var iRet = GenApiNative.CreateNodeMapFromMemory((System.IntPtr)ptrBuffer, (System.UIntPtr)bytes.Length, Switch.On, ref nodeMapHandle);

						if (GenApiStatus.Success != iRet)
						{
							Globals.LogError(iRet, Resources.CreateNodeMapFailed, Resources.ReadConfigurationFunc);
							return false;
						}
					}

					// The text is set only after the node map was created.
					XmlDescription = Globals.ReadXmlText(bytes);

					return true;
				}
				else if (ext == Resources.Xml)
				{
					if (Globals.TraceDetailed && !compressed)
					{
					    var t = new byte[bytes.Length];
					    bytes.CopyTo(t, 0);
					    Globals.LogBinaryCall(ext, t);
					    compressed = true;
					}

					string text;
					var encoding = Api.StringEncoding;

					// The text is decoded with the producer's string encoding, and trailing NULs
					// are trimmed.
					if (CharEncoding.Utf8 == encoding)
					{
						text = System.Text.Encoding.UTF8.GetString(bytes).TrimEnd('\0');
					}
					else
					{
						text = System.Text.Encoding.ASCII.GetString(bytes).TrimEnd('\0');
					}

					// The text is set before the node map is created, so it remains even if
					// creation fails.
					XmlDescription = text;

					int xmlDataSize = bytes.Length;

                    // Trailing zero bytes are excluded from the size passed. For example, 672
                    // bytes ending in two zeros are parsed as 670.
                    while (xmlDataSize>0 && bytes[xmlDataSize - 1] == 0)
                    {
                        xmlDataSize--;
                    }

					fixed (byte* ptrBuffer = bytes)
					{
						var iRet = GenApiNative.CreateNodeMapFromMemory((System.IntPtr)ptrBuffer, (System.UIntPtr)xmlDataSize, Switch.Off, ref nodeMapHandle);

						if (GenApiStatus.Success != iRet)
						{
							Globals.LogError(iRet, Resources.CreateNodeMapFailed, Resources.ReadConfigurationFunc);
							return false;
						}
					}
					return true;
				}
			}
			// No URL produced a node map.
			return false;
		}
		catch (System.Exception e)
		{
			Globals.LogException(e, Resources.ReadConfigurationFunc);
			return false;
		}
	}

	/// <summary>
	/// Parses a file url.
	/// </summary>
	private static bool Parse(string url, out string path, out string ext)
	{
		path = url;

		// constructs the file path. 
		path = path.Substring(Resources.FileScheme.Length);

		// chop off the machine name, just use local paths.
		if (path.StartsWith(Resources.HostPrefix))
		{
			path = path.Substring(Resources.HostPrefix.Length);
		}

		// replace DOS characters.
		path = path.Replace(Resources.Backslash, Resources.Slash);

		// The drive fix applies only when the second character is '|', as in "C|/...".
		if (path.Length > 1 && path[1] == '|')
		{
			path = path.Substring(0, 1) + Resources.DriveSeparator + path.Substring(2);
		}

		// remove any extra parameters.
		int nChop = path.IndexOf('?');

		if (-1 != nChop)
		{
			path = path.Substring(0, nChop);
		}

		path = path.Trim('\0', '\n', ' ');

		// The extension is the last three characters, lowercased, such as "xml" for "a.xml".
		// Shorter paths give "".
		if ( path.Length >= 3)
        {
            ext = path.Substring(path.Length - 3);
        }
        else
        {
            ext = "";
        }

        ext = ext.ToLowerInvariant();

        // Parse never fails, so an unusable path shows up only when the file is read.
        return true;
	}

	/// <summary>
	/// Parses a memory url.
	/// </summary>
	private static bool ParseRaw(string raw, out string ext, out ulong offset, out ulong size)
	{
		var path = raw.Split(';');

		// Exactly three ';'-separated parts are required: name, address and length.
		if (3 != path.Length)
		{
			ext = null;
			offset = 0;
			size = 0;
			return false;
		}

        if (path[0].Length >= 3)
        {
            ext = path[0].Substring(path[0].Length - 3, 3);
        }
        else
        {
            ext = "";
        }

        ext = ext.ToLowerInvariant();

		var sAddress = path[1];
		var sSize = path[2];

		// Anything after '?' in the length part is dropped before parsing.
		int nChop = sSize.IndexOf('?');

		if (-1 != nChop)
		{
			sSize = sSize.Substring(0, nChop);
		}

		// The address and length must both be hexadecimal without a "0x" prefix.
		var bValidAddress = System.UInt64.TryParse(sAddress, System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out offset);
		var bValidSize = System.UInt64.TryParse(sSize, System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out size);

		return bValidAddress & bValidSize;
	}

	/// <summary>
	/// Retrieves the name of the port.
	/// </summary>
	private string GetPortName()
	{
		try
		{
		    System.UIntPtr size = System.UIntPtr.Zero;

		    AccessMode property = AccessMode.String;

			// get the size of the information from the port.
			Globals.LogCall(Resources.ProducerPortInfoFunc, new object[] { Handle, EnumTextExtensions.ToPortInfoText(Level.PortName), 0 });

			// The first call passes a null buffer to obtain the size. The second call fills a
			// buffer of that size.
			ErrorCode error = Api.GetPortInfo(Handle, Level.PortName, ref property, System.IntPtr.Zero, ref size);

			if (ErrorCode.None != error)
			{
				Globals.LogError(error, Resources.TLConfigurationInformationRetrievalFailed, Resources.RetrieveDescriptionFunc);
				return string.Empty;
			}

			// access the information.
			using (NativeBuffer information = new NativeBuffer(size))
			{
				// get the information from the port.
				Globals.LogCall(Resources.ProducerPortInfoFunc, new object[] { Handle, EnumTextExtensions.ToPortInfoText(Level.PortName) });

				error = Api.GetPortInfo(Handle, Level.PortName, ref property, information.Pointer, ref size);

				if (ErrorCode.None != error)
				{
					Globals.LogError(error, Resources.TLConfigurationInformationRetrievalFailed, Resources.RetrieveDescriptionFunc);
					return string.Empty;
				}
	
				var description = Api.ReadString(information.Pointer, (int)size, true);

			    Globals.LogMessage(Resources.FoundProducerPropertyTemplate1 + description + Resources.Template2);

				return description;
			}
		}
		catch (System.Exception e)
		{
			Globals.LogException(e, Resources.RetrieveDescriptionFunc);
			return string.Empty;
		}
	}

	/// <summary>
	/// Retrieves the urls of the feature description. 
	/// </summary>
	private System.Collections.Generic.List<string> GetDescriptionUrls()
	{
		// result
		System.Collections.Generic.List<string> addresses = new System.Collections.Generic.List<string>();

		ErrorCode error;

		System.UIntPtr size = System.UIntPtr.Zero;

		// These exports may be missing, in which case the bound delegates are null and only
		// GCGetPortURL is used.
		if (null != Api.GetNumPortUrls && null != Api.GetPortUrlInfo)
		{
			AccessMode dataType = AccessMode.Unknown;

		    uint count = 0;

		    // query the number of urls.
		    Globals.LogCall(Resources.NumberOfUrlsFunc, new object[] { Handle });

		    error = Api.GetNumPortUrls(Handle, ref count);

		    if (ErrorCode.None == error)
		    {
		        Globals.LogMessage(string.Format(Resources.TLConfigurationCount, count));

		        for (uint ii = 0; ii < count; ii++)
		        {
		            Globals.LogCall(Resources.UrlInfoTlFunc, new object[] { Handle, ii, EnumTextExtensions.ToUrlInfoText(Phase.Url), 0 });

		            // The size query comes first, then a buffer of that size is filled.
		            error = Api.GetPortUrlInfo(Handle, ii, Phase.Url, ref dataType, System.IntPtr.Zero, ref size);

		            if (ErrorCode.None == error)
		            {
		                using (var information = new NativeBuffer(size))
		                {
		                    Globals.LogCall(Resources.UrlInfoTlFunc, new object[] { Handle, ii, EnumTextExtensions.ToUrlInfoText(Phase.Url) });
		                    error = Api.GetPortUrlInfo(Handle, ii, Phase.Url, ref dataType, information.Pointer, ref size);

		                    if (ErrorCode.None == error)
		                    {
		                        var url = Api.ReadString(
		                            information.Pointer, (int)size, true);

		                        Globals.LogMessage(
		                            string.Format(Resources.FoundTheInterfaceUrlTemplate, ii, url));

		                        // Empty URLs are not collected.
		                        if (url.Length > 0)
		                        {
		                            addresses.Add(url);
		                        }
		                    }
		                }
		            }

		            // A failing index is logged and the remaining indices are still read.
		            if (ErrorCode.None != error)
		            {
		                Globals.LogError(error, Resources.TLConfigurationInformationRetrievalFailed, Resources.RetrieveInterfaceIDsFunc);
		            }
		        }
		    }
		    else
		    {
		        Globals.LogError(error, Resources.FailedToRetrieveTheNumberOfUrLs, Resources.RetrieveInterfaceIDsFunc);
		    }
		}

		// attempt to get information using the other method.
		if (0 == addresses.Count)
		{
			// get the information from the port.
			Globals.LogCall(Resources.GetTlUrlFunc, new object[] { Handle, 0 });

			error = Api.GetPortUrl(Handle, System.IntPtr.Zero, ref size);

			if (ErrorCode.None == error)
			{
				// access the information.
				using (var information = new NativeBuffer(size))
				{
					// get the information from the port.
					Globals.LogCall(Resources.GetTlUrlFunc, new object[] { Handle });

					error = Api.GetPortUrl(Handle, information.Pointer, ref size);

					if (ErrorCode.None == error)
					{
						var urls = Api.ReadString(information.Pointer, (int)size, false);

						Globals.LogMessage(string.Format(Resources.FoundTheInterfaceUrlsTemplate, urls));

						// Several URLs arrive in one NUL-separated string.
						addresses.AddRange(urls.Split(TextConstants.UrlSeparators, System.StringSplitOptions.RemoveEmptyEntries));
					}
				}
			}
			else
			{
				Globals.LogError(error, Resources.TLInformationRetrievalFailed, Resources.RetrieveInterfaceIDsFunc);
			}
		}

		return addresses;
	}

	/// <summary>
	/// The buffer that is attached to the node map.
	/// </summary>
	private Buffer attachedBuffer;
	/// <summary>
	/// This flag is set only by CreateNodes.
	/// </summary>
	private bool canAttachBuffers;

	/// <summary>
	/// A list of nodes in the node map.
	/// </summary>
	private readonly System.Collections.Generic.List<FeatureNode> nodes;

	/// <summary>
	/// A dictionary of nodes in the node map.
	/// </summary>
	private readonly System.Collections.Generic.Dictionary<string, FeatureNode> nodeDictionary;

    /// <summary>
    /// The native node map being accessed.
    /// </summary>
    private NodeMapHandle nodeMapHandle;

	/// <summary>
	/// The adapter connecting the node map to the port.
	/// </summary>
	private GenApiPortAdapter portAdapter;

	/// <summary>
	/// The prefix removed from node names.
	/// </summary>
	internal static readonly string NodePrefix = Resources.NodeNameSeparator;
}
#pragma warning restore CS3021 // Type or member does not need a CLSCompliant attribute because the assembly does not have a CLSCompliant attribute
