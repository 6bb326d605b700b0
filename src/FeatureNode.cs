/*
 * Wraps one native feature node from a NodeMap and exposes typed reads and writes, metadata
 * queries, related-node lists and a change callback. The constructor maps the native node type to
 * a FeatureKind and a set of kind flags. Each typed public accessor checks the matching flag and
 * returns a fixed fallback for the wrong kind without any native call. Private helpers call
 * GenApiNative with the address of a local value or a NativeBuffer; on a failing status or an
 * exception they log and return a default instead of throwing. Related-node lists are resolved to
 * the FeatureNode instances already held in the owning map's NodesByName, and Dispose removes any
 * registered callback and frees the string buffer.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using EvvoVik;
using EvvoVik.GenApi;

internal sealed class FeatureNode : IDisposable
{
    /// <summary>
    /// Owning map: its NodesByName resolves related-node names to instances, and its Api supplies
    /// the string encoding and the decoder for string values.
    /// </summary>
    private readonly NodeMap nodeMap;
    private readonly string name;
    /// <summary>
    /// Native handle passed to each GenApiNative call made by this class; it is only read here and
    /// is not released by Dispose.
    /// </summary>
    private readonly NodeHandle handle;
    /// <summary>
    /// Non-null only while a native registration is active, that is, after RegisterNativeCallback
    /// returned a nonzero context; holding the adapter keeps its delegate referenced for that time.
    /// </summary>
    private CallbackAdapter callback = null;
    /// <summary>
    /// Result cache for GetEnumEntries, filled on the first call and never cleared or refreshed
    /// afterwards.
    /// </summary>
    private FeatureNode[] cachedChildren = null;
    /// <summary>
    /// Allocated only for String, Enumeration and EnumEntry nodes, the only kinds whose accessors
    /// reach ReadString; it stays null for every other kind and is set back to null by Dispose.
    /// </summary>
    private NativeBuffer buffer = null!;
    /// <summary>
    /// At most one of the kind flags below is set by the constructor, and none is set for an
    /// unknown node type; isSelector is queried separately and is not a kind.
    /// </summary>
    private readonly bool isBoolean = false;
    private readonly bool isCategory = false;
    private readonly bool isCommand = false;
    private readonly bool isEnumeration = false;
    private readonly bool isEnumEntry = false;
    private readonly bool isFloat = false;
    private readonly bool isInteger = false;
    private readonly bool isSelector = false;
    private readonly bool isString = false;
    private readonly FeatureKind kind;
    /// <summary>
    /// Name as reported by the node with the map's prefix stripped, computed once at construction;
    /// the Name property and every log message use this value.
    /// </summary>
    private readonly string featureName;

    internal FeatureNode(NodeHandle nodeHandle, string nodeName, NodeMap owner)
    {
        handle = nodeHandle;
        nodeMap = owner;
        name = nodeName;

        // Register variants share the kind of their plain type, so StringReg, IntReg and FloatReg
        // nodes go through the same accessors as String, Integer and Float.
        switch (handle.Type)
        {
            case NodeType.String:
            case NodeType.StringReg:
                kind = FeatureKind.String;
                // A fixed 1024-byte buffer serves most reads; ReadString falls back to a temporary
                // larger buffer when a value fills it.
                buffer = new NativeBuffer(1024);
                isString = true;
                break;
            case NodeType.Integer:
            case NodeType.IntReg:
                kind = FeatureKind.Integer;
                isInteger = true;
                break;
            case NodeType.Boolean:
                kind = FeatureKind.Boolean;
                isBoolean = true;
                break;
            case NodeType.Command:
                kind = FeatureKind.Command;
                isCommand = true;
                break;
            case NodeType.Float:
            case NodeType.FloatReg:
                kind = FeatureKind.Float;
                isFloat = true;
                break;
            case NodeType.Enumeration:
                kind = FeatureKind.Enumeration;
                buffer = new NativeBuffer(1024);
                isEnumeration = true;
                break;
            case NodeType.EnumEntry:
                kind = FeatureKind.EnumEntry;
                buffer = new NativeBuffer(1024);
                isEnumEntry = true;
                break;
            case NodeType.Category:
                kind = FeatureKind.Category;
                isCategory = true;
                break;
            default:
                kind = FeatureKind.Unknown;
                break;
        }

        // Both calls query the native node, so they must follow the handle assignment;
        // QueryIsSelector also reads the kind flags, so it has to run after the switch.
        featureName = ReadFeatureName();
        isSelector = QueryIsSelector();
    }

    public FeatureKind Kind
    {
        get { return kind; }
    }

    public bool IsSelector
    {
        get { return isSelector; }
    }

    public string Name
    {
        get { return featureName; }
    }

    /// <summary>
    /// A command is triggered by writing the integer 1; for any other kind the &amp;&amp;
    /// short-circuits and no native call is made.
    /// </summary>
    public bool Execute()
    {
        Globals.LogCall(StringDecoder.Decode("", 59931), new object[]{Name});
        return isCommand && WriteInteger(1L);
    }

    /// <summary>
    /// Booleans are read through the integer path, and any nonzero number counts as true; if the
    /// read fails, ReadInteger leaves number at 0, so value is false along with the false result.
    /// </summary>
    public bool TryGetBoolean(out bool value, bool noVerify)
    {
        Globals.LogCall(StringDecoder.Decode("", 62661), new object[]{Name, noVerify});

        if (isBoolean)
        {
            var result = ReadInteger(out long number, noVerify);
            value = (number != 0L);
            return result;
        }

        value = false;
        return false;
    }

    public bool SetBoolean(bool value)
    {
        Globals.LogCall(StringDecoder.Decode("", 58210), new object[]{Name, value});

        if (isBoolean)
        {
            // Booleans are written as 1 or 0 through the same integer write used by Execute and
            // SetInteger.
            long number = value?1L:0L;
            return WriteInteger(number);
        }

        return false;
    }

    /// <summary>
    /// The enumeration's current value comes back as text, read through the node's shared string
    /// buffer.
    /// </summary>
    public bool TryGetEnumValue(out string value, bool noVerify)
    {
        Globals.LogCall(StringDecoder.Decode("", 59845), new object[]{Name, noVerify});

        if (isEnumeration)
        {
            return ReadString(out value, noVerify);
        }

        value = string.Empty;
        return false;
    }

    public bool SetEnumValue(string value)
    {
        Globals.LogCall(StringDecoder.Decode("", 63275), new object[]{Name, value});
        return isEnumeration && WriteString(value);
    }

    /// <summary>
    /// For non-float nodes the bounds and increment return sentinels (double.Epsilon,
    /// double.MaxValue, double.MinValue); for float nodes a failed query returns 0.0, which cannot
    /// be told apart from a real zero.
    /// </summary>
    public double GetIncrement()
    {
        Globals.LogCall(StringDecoder.Decode("", 60986), new object[]{Name});

        if (isFloat)
        {
            return GetFloatInfo(Feature.Increment);
        }

        return double.Epsilon;
    }

    public double GetMaximum()
    {
        Globals.LogCall(StringDecoder.Decode("", 59212), new object[]{Name});

        if (isFloat)
        {
            return GetFloatInfo(Feature.Maximum);
        }

        return double.MaxValue;
    }

    public double GetMinimum()
    {
        Globals.LogCall(StringDecoder.Decode("", 57753), new object[]{Name});

        if (isFloat)
        {
            return GetFloatInfo(Feature.Minimum);
        }

        return double.MinValue;
    }

    public bool TryGetFloat(out double value, bool noVerify)
    {
        Globals.LogCall(StringDecoder.Decode("", 58637), new object[]{Name, noVerify});

        if (isFloat)
        {
            return ReadFloat(out value, noVerify);
        }

        value = 0.0;
        return false;
    }

    public bool SetFloat(double value)
    {
        Globals.LogCall(StringDecoder.Decode("", 60059), new object[]{Name, value});
        return isFloat && WriteFloat(value);
    }

    /// <summary>
    /// Integer counterparts of the float bounds: non-integer nodes get 1, long.MaxValue and
    /// long.MinValue, while a failed native query on an integer node returns 0.
    /// </summary>
    public long GetIntegerIncrement()
    {
        Globals.LogCall(StringDecoder.Decode("", 63605), new object[]{Name});

        if (isInteger)
        {
            return GetIntegerInfo(Feature.Increment);
        }

        return 1L;
    }

    public long GetIntegerMaximum()
    {
        Globals.LogCall(StringDecoder.Decode("", 63179), new object[]{Name});

        if (isInteger)
        {
            return GetIntegerInfo(Feature.Maximum);
        }

        return long.MaxValue;
    }

    public long GetIntegerMinimum()
    {
        Globals.LogCall(StringDecoder.Decode("", 60845), new object[]{Name});

        if (isInteger)
        {
            return GetIntegerInfo(Feature.Minimum);
        }

        return long.MinValue;
    }

    public bool TryGetInteger(out long value, bool noVerify)
    {
        Globals.LogCall(StringDecoder.Decode("", 58663), new object[]{Name, noVerify});

        if (isInteger)
        {
            return ReadInteger(out value, noVerify);
        }

        value = 0L;
        return false;
    }

    public bool SetInteger(long value)
    {
        Globals.LogCall(StringDecoder.Decode("", 61937), new object[]{Name, value});
        return isInteger && WriteInteger(value);
    }

    public bool TryGetString(out string value, bool noVerify)
    {
        Globals.LogCall(StringDecoder.Decode("", 57988), new object[]{Name, noVerify});

        if (isString)
        {
            return ReadString(out value, noVerify);
        }

        value = string.Empty;
        return false;
    }

    public bool SetString(string value)
    {
        Globals.LogCall(StringDecoder.Decode("", 62222), new object[]{Name, value});
        return isString && WriteString(value);
    }

    /// <summary>
    /// No kind check is made, so any node can be asked. The raw number maps 0, 1, 2, 3 and 16 to
    /// the five modes; a failed query returns 0 and any other number also ends in NotAvailable, for
    /// example a raw 16 gives NotImplemented while a raw 4 gives NotAvailable.
    /// </summary>
    public FeatureAccessModeInfo GetAccessMode()
    {
        Globals.LogCall(StringDecoder.Decode("", 63593), new object[]{Name});
        int accessMode = (int)GetIntegerInfo(Feature.AccessMode);

        switch (accessMode)
        {
            case 0:
                return FeatureAccessModeInfo.NotAvailable;
            case 1:
                return FeatureAccessModeInfo.ReadOnly;
            case 2:
                return FeatureAccessModeInfo.WriteOnly;
            case 3:
                return FeatureAccessModeInfo.ReadWrite;
            case 16:
                return FeatureAccessModeInfo.NotImplemented;
            default:
                return FeatureAccessModeInfo.NotAvailable;
        }
    }

    /// <summary>
    /// Text metadata accessors return an empty string when the native query fails, so an empty
    /// result does not tell absence apart from failure.
    /// </summary>
    public string GetDescription()
    {
        Globals.LogCall(StringDecoder.Decode("", 61194), new object[]{Name});
        return GetStringInfo(Feature.Description);
    }

    public string GetDisplayName()
    {
        Globals.LogCall(StringDecoder.Decode("", 58380), new object[]{Name});
        return GetStringInfo(Feature.DisplayName);
    }

    /// <summary>
    /// Only enum entries answer here, and they read with verification (noVerify false); other kinds
    /// and failed reads both return an empty string.
    /// </summary>
    public string GetStringValue()
    {
        Globals.LogCall(StringDecoder.Decode("", 57973), new object[]{Name});

        if (isEnumEntry)
        {
            if (ReadString(out string value, false))
            {
                return value;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Fetches the full description text only to test it, and a failed query counts as having no
    /// description.
    /// </summary>
    public bool HasDescription()
    {
        Globals.LogCall(StringDecoder.Decode("", 61438), new object[]{Name});
        return !string.IsNullOrEmpty(GetStringInfo(Feature.Description));
    }

    public int GetPrincipalInterface()
    {
        Globals.LogCall(StringDecoder.Decode("", 58929), new object[]{Name});
        return (int)GetIntegerInfo(Feature.PrincipalInterface);
    }

    /// <summary>
    /// Makes no native query; the result is constant for every node.
    /// </summary>
    public bool IsLocked()
    {
        Globals.LogCall(StringDecoder.Decode("", 60160), new object[]{Name});
        return false;
    }

    /// <summary>
    /// Only integer and float nodes query the native representation; the raw number is cast
    /// straight to the enum, so the enum's members must use the native numbering, and a failed
    /// query yields the member valued 0.
    /// </summary>
    public FeatureRepresentationInfo GetRepresentation()
    {
        Globals.LogCall(StringDecoder.Decode("", 59961), new object[]{Name});

        if (isInteger || isFloat)
        {
            return (FeatureRepresentationInfo)(int)GetIntegerInfo(Feature.Representation);
        }

        return FeatureRepresentationInfo.Linear;
    }

    public string GetToolTip()
    {
        Globals.LogCall(StringDecoder.Decode("", 57788), new object[]{Name});
        return GetStringInfo(Feature.ToolTip);
    }

    public string GetUnit()
    {
        Globals.LogCall(StringDecoder.Decode("", 60397), new object[]{Name});
        return GetStringInfo(Feature.Unit);
    }

    /// <summary>
    /// Raw values 0 through 3 map in order to the four levels; a failed query returns 0 and any
    /// other number also maps to Invisible.
    /// </summary>
    public FeatureVisibilityInfo GetVisibility()
    {
        Globals.LogCall(StringDecoder.Decode("", 63706), new object[]{Name});

        switch ((int)GetIntegerInfo(Feature.Visibility))
        {
            case 0:
                return FeatureVisibilityInfo.Invisible;
            case 1:
                return FeatureVisibilityInfo.Beginner;
            case 2:
                return FeatureVisibilityInfo.Expert;
            case 3:
                return FeatureVisibilityInfo.Guru;
            default:
                return FeatureVisibilityInfo.Invisible;
        }
    }

    internal string GetChunkId()
    {
        Globals.LogCall(StringDecoder.Decode("", 63044), new object[]{Name});
        return GetStringInfo(Feature.ChunkId);
    }

    internal string GetEventId()
    {
        Globals.LogCall(StringDecoder.Decode("", 62756), new object[]{Name});
        return GetStringInfo(Feature.EventId);
    }

    /// <summary>
    /// The nested checks amount to "none of enumeration, boolean, string, integer or float"; those
    /// other kinds return false with no logging and no native query.
    /// </summary>
    private bool QueryIsSelector()
    {
        if (!isEnumeration)
        {
            if (!isBoolean)
            {
                if (!isString)
                {
                    if (!isInteger)
                    {
                        if (!isFloat)
                        {
                            return false;
                        }
                    }
                }
            }
        }

        Globals.LogCall(StringDecoder.Decode("", 61898), new object[]{Name});

        return (GetIntegerInfo(Feature.IsSelector) != 0L);
    }

    /// <summary>
    /// Keeps only the text after the first occurrence of NodeMap.NodePrefix; for example, with a
    /// prefix of "P:" the text "abcP:Gain" becomes "Gain", text without the prefix is returned
    /// unchanged, and a failed query gives an empty name.
    /// </summary>
    private string ReadFeatureName()
    {
        string text = GetStringInfo(Feature.Name);
        int prefixIndex = text.IndexOf(NodeMap.NodePrefix);

        if (prefixIndex != -1)
        {
            text = text.Substring(prefixIndex + NodeMap.NodePrefix.Length);
        }

        return text;
    }

    public FeatureNode[] GetDependingNodes()
    {
        Globals.LogCall(StringDecoder.Decode("", 63685), new object[]{Name});
        return GetNodes(ListSelector.Depending);
    }

    /// <summary>
    /// Makes no enumeration check. Any result, including an empty array after a failed fetch, is
    /// non-null and therefore cached, so later calls return it without asking the node again.
    /// </summary>
    public FeatureNode[] GetEnumEntries()
    {
        if (cachedChildren == null)
        {
            Globals.LogCall(StringDecoder.Decode("", 57801), new object[]{Name});
            cachedChildren = GetNodes(ListSelector.Entries);
        }

        return cachedChildren;
    }

    /// <summary>
    /// Only categories list child features; other kinds get an empty array without a native call.
    /// </summary>
    public FeatureNode[] GetFeatures()
    {
        Globals.LogCall(StringDecoder.Decode("", 61997), new object[]{Name});

        if (isCategory)
        {
            return GetNodes(ListSelector.Features);
        }
        
        return Array.Empty<FeatureNode>();
    }

    public FeatureNode[] GetParents()
    {
        Globals.LogCall(StringDecoder.Decode("", 59261), new object[]{Name});
        return GetNodes(ListSelector.Parents);
    }

    /// <summary>
    /// Only nodes found to be selectors at construction list their selected nodes; others get an
    /// empty array.
    /// </summary>
    public FeatureNode[] GetSelectedNodes()
    {
        Globals.LogCall(StringDecoder.Decode("", 62348), new object[]{Name});

        if (isSelector)
        {
            return GetNodes(ListSelector.Selected);
        }
        
        return Array.Empty<FeatureNode>();
    }

    public FeatureNode[] GetSelectingNodes()
    {
        Globals.LogCall(StringDecoder.Decode("", 63647), new object[]{Name});
        return GetNodes(ListSelector.Selecting);
    }

    /// <summary>
    /// Any existing registration is removed first, so a node holds at most one callback, and
    /// passing null simply clears it. A zero context from the native call counts as failure: the
    /// new adapter is dropped and callback stays null. Exceptions are logged, not thrown.
    /// </summary>
    public void RegisterCallback(Action action)
    {
        Globals.LogCall(StringDecoder.Decode("", 57558), new object[]{Name});

        if (callback != null)
        {
            UnregisterCallback();
        }

        try
        {
            if (action != null)
            {
                CallbackAdapter adapter = new CallbackAdapter(action);
                long context = RegisterNativeCallback(adapter.Callback);

                if (context != 0L)
                {
                    adapter.Context = context;
                    callback = adapter;
                }
            }
        }
        catch (Exception ex)
        {
            Globals.LogException(ex, string.Format(StringDecoder.Decode("", 63157), Name));
        }
    }

    /// <summary>
    /// Does nothing when no callback is held. DeregisterNativeCallback catches its own errors, so
    /// the field is cleared even when the native call reports failure.
    /// </summary>
    public void UnregisterCallback()
    {
        Globals.LogCall(StringDecoder.Decode("", 61801), new object[]{Name});

        try
        {
            if (callback != null)
            {
                DeregisterNativeCallback(callback.Context);
                callback = null;
            }
        }
        catch (Exception ex)
        {
            Globals.LogException(ex, string.Format(StringDecoder.Decode("", 59272), Name));
        }
    }

    /// <summary>
    /// Can be called more than once because both fields are nulled. After disposal a string read
    /// throws inside ReadString's try block and returns false.
    /// </summary>
    public void Dispose()
    {
        if (callback != null)
        {
            UnregisterCallback();
        }

        if (buffer != null)
        {
            buffer.Dispose();
            buffer = null!;
        }
    }

    /// <summary>
    /// NodeInvalidate is checked for null before use; when it is null the method returns silently.
    /// </summary>
    public void Invalidate()
    {
        Globals.LogCall(StringDecoder.Decode("", 61025), new object[]{Name});

        if (GenApiNative.NodeInvalidate == null)
        {
            return;
        }

        try
        {
            GenApiStatus status = GenApiNative.NodeInvalidate(handle);

            if (status != GenApiStatus.Success)
            {
                Globals.LogError(status, StringDecoder.Decode("", 63654), StringDecoder.Decode("", 58751) + Name + StringDecoder.Decode("", 61806));
            }
        }
        catch (Exception ex)
        {
            Globals.LogException(ex, StringDecoder.Decode("", 58751) + Name + StringDecoder.Decode("", 61806));
        }
    }

    /// <summary>
    /// Names that the map does not know are dropped before lookup, so the result can be shorter
    /// than the native list; the returned instances are the ones shared with the map, not new
    /// wrappers.
    /// </summary>
    private FeatureNode[] GetNodes(ListSelector list)
    {
        try
        {
            return GetNodeNames(list).Where(nodeMap.NodesByName.ContainsKey).Select(LookupNode).ToArray();
        }
        catch (Exception ex)
        {
            Globals.LogException(ex, string.Format(StringDecoder.Decode("", 57376), Name));
            return Array.Empty<FeatureNode>();
        }
    }

    /// <summary>
    /// Uses two native calls: the first passes a null pointer so that only size is filled in, then
    /// a buffer of that size is allocated and the second call fills it. A failure at any stage
    /// returns an empty array.
    /// </summary>
    private string[] GetNodeNames(ListSelector list)
    {
        try
        {
            nuint size = new nuint();
            GenApiStatus status;

            status = GenApiNative.NodeGetList(handle, list, IntPtr.Zero, ref size);

            if (status != GenApiStatus.Success)
            {
                Globals.LogError(status, StringDecoder.Decode("", 59512), StringDecoder.Decode("", 63657) + Name + StringDecoder.Decode("", 62213) + EnumTextExtensions.ToNodeListText(list) + StringDecoder.Decode("", 62566));
                return Array.Empty<string>();
            }

            using (NativeBuffer names = new NativeBuffer(size))
            {
                status = GenApiNative.NodeGetList(handle, list, names.Pointer, ref size);

                if (status != GenApiStatus.Success)
                {
                    Globals.LogError(status, StringDecoder.Decode("", 59512), StringDecoder.Decode("", 63657) + Name + StringDecoder.Decode("", 62213) + EnumTextExtensions.ToNodeListText(list) + StringDecoder.Decode("", 62566));
                    return Array.Empty<string>();
                }

                // The string is read for exactly size bytes, so separators and any zero characters
                // inside that length are kept; splitting with RemoveEmptyEntries discards the
                // empty pieces they leave.
                string text = Marshal.PtrToStringAnsi(names.Pointer, (int)size);
                return text.Split(NodeList.Separators, StringSplitOptions.RemoveEmptyEntries);
            }
        }
        catch (Exception ex)
        {
            Globals.LogException(ex, StringDecoder.Decode("", 63657) + Name + StringDecoder.Decode("", 62213) + EnumTextExtensions.ToNodeListText(list) + StringDecoder.Decode("", 62566));
            return Array.Empty<string>();
        }
    }

    private void DeregisterNativeCallback(long context)
    {
        try
        {
            GenApiStatus status = GenApiNative.NodeDeregisterCallback(handle, context);

            if (status != GenApiStatus.Success)
            {
                Globals.LogError(status, StringDecoder.Decode("", 61316), StringDecoder.Decode("", 61284) + Name + StringDecoder.Decode("", 57831));
            }
        }
        catch (Exception ex)
        {
            Globals.LogException(ex, StringDecoder.Decode("", 61284) + Name + StringDecoder.Decode("", 57831));
        }
    }

    /// <summary>
    /// The context is returned through the ref argument, and 0 stands for failure; RegisterCallback
    /// relies on that to decide whether registration took.
    /// </summary>
    private long RegisterNativeCallback(PGenApiNodeCallback nodeCallback)
    {
        try
        {
            long context = 0L;

            var status = GenApiNative.NodeRegisterCallback(handle, SingleValue.Default, nodeCallback, IntPtr.Zero, ref context);

            if (status != GenApiStatus.Success)
            {
                Globals.LogError(status, StringDecoder.Decode("", 57366), StringDecoder.Decode("", 62915) + Name + StringDecoder.Decode("", 63422));
                return 0L;
            }

            return context;
        }
        catch (Exception ex)
        {
            Globals.LogException(ex, StringDecoder.Decode("", 62915) + Name + StringDecoder.Decode("", 63422));
            return 0L;
        }
    }

    /// <summary>
    /// Reads into a local double whose address is passed directly; locals do not move, so no
    /// pinning is needed. The size is 8 bytes and the value kind is Float64, and a failed status or
    /// an exception returns 0.0.
    /// </summary>
    private unsafe double GetFloatInfo(Feature info)
    {
        try
        {
            double value = 0.0;

            nuint size = (UIntPtr)sizeof(double);
            ValueKind kind = ValueKind.Float64;

            var status = GenApiNative.NodeGetInfo(handle, info, ref kind, (IntPtr)(&value), ref size);
            
            if (status != GenApiStatus.Success)
            {
                Globals.LogError(status, StringDecoder.Decode("", 61900), StringDecoder.Decode("", 63437) + Name + StringDecoder.Decode("", 63222) + EnumTextExtensions.ToNodeInfoText(info) + StringDecoder.Decode("", 58139));
                return 0.0;
            }
            
            return value;
        }
        catch (Exception ex)
        {
            Globals.LogException(ex, StringDecoder.Decode("", 63437) + Name + StringDecoder.Decode("", 63222) + EnumTextExtensions.ToNodeInfoText(info) + StringDecoder.Decode("", 58139));
            return 0.0;
        }
    }

    /// <summary>
    /// Same pattern with a 64-bit integer; callers cast the result to int for the enum-valued
    /// queries, and 0 is returned on failure.
    /// </summary>
    private unsafe long GetIntegerInfo(Feature info)
    {
        try
        {
            long value = 0L;

            nuint size = (UIntPtr)sizeof(long);
            ValueKind kind = ValueKind.Int64;

            var status = GenApiNative.NodeGetInfo(handle, info, ref kind, (IntPtr)(&value), ref size);
            
            if (status != GenApiStatus.Success)
            {
                Globals.LogError(status, StringDecoder.Decode("", 58759), StringDecoder.Decode("", 59010) + Name + StringDecoder.Decode("", 57464) + EnumTextExtensions.ToNodeInfoText(info) + StringDecoder.Decode("", 60301));
                return 0L;
            }
            
            return value;
        }
        catch (Exception ex)
        {
            Globals.LogException(ex, StringDecoder.Decode("", 59010) + Name + StringDecoder.Decode("", 57464) + EnumTextExtensions.ToNodeInfoText(info) + StringDecoder.Decode("", 60301));
            return 0L;
        }
    }

    /// <summary>
    /// Uses the same two-call pattern as GetNodeNames: query the length with a null pointer, then
    /// allocate a buffer of that length and fill it.
    /// </summary>
    private string GetStringInfo(Feature info)
    {
        try
        {
            nuint size = UIntPtr.Zero;
            ValueKind kind = ValueKind.String;
            GenApiStatus status;

            status = GenApiNative.NodeGetInfo(handle, info, ref kind, IntPtr.Zero, ref size);

            if (status != GenApiStatus.Success)
            {
                Globals.LogError(status, StringDecoder.Decode("", 57696), StringDecoder.Decode("", 58879) + Name + StringDecoder.Decode("", 62041) + EnumTextExtensions.ToNodeInfoText(info) + StringDecoder.Decode("", 61032));
                return string.Empty;
            }

            using (NativeBuffer textBuffer = new NativeBuffer(size))
            {
                status = GenApiNative.NodeGetInfo(handle, info, ref kind, textBuffer.Pointer, ref size);

                if (status != GenApiStatus.Success)
                {
                    Globals.LogError(status, StringDecoder.Decode("", 57696), StringDecoder.Decode("", 58879) + Name + StringDecoder.Decode("", 62041) + EnumTextExtensions.ToNodeInfoText(info) + StringDecoder.Decode("", 61032));
                    return string.Empty;
                }

                // Reading an explicit length keeps any trailing zero characters that the native
                // length includes, so they are trimmed off.
                string text = Marshal.PtrToStringAnsi(textBuffer.Pointer, (int)size);
                return text.TrimEnd('\0');
            }
        }
        catch (Exception ex)
        {
            Globals.LogException(ex, StringDecoder.Decode("", 58879) + Name + StringDecoder.Decode("", 62041) + EnumTextExtensions.ToNodeInfoText(info));
            return string.Empty;
        }
    }

    /// <summary>
    /// noVerify selects OptionFlags.Writable and otherwise OptionFlags.None; value stays 0.0 unless
    /// the read succeeds, and the value read is logged on success.
    /// </summary>
    private unsafe bool ReadFloat(out double value, bool noVerify)
    {
        value = 0.0;

        try
        {
            nuint size = (UIntPtr)sizeof(double);
            ValueKind kind = ValueKind.Float64;
            OptionFlags flags = (noVerify ? OptionFlags.Writable : OptionFlags.None);
            double number = 0.0;

            GenApiStatus status = GenApiNative.NodeGetValue(handle, flags, ref kind, (IntPtr)(&number), ref size);

            if (status != GenApiStatus.Success)
            {
                Globals.LogError(status, StringDecoder.Decode("", 63710), StringDecoder.Decode("", 58192) + Name + StringDecoder.Decode("", 62670));
                return false;
            }

            value = number;
            Globals.LogMessage(string.Format(StringDecoder.Decode("", 58146), Name, value));
            
            return true;
        }
        catch (Exception ex)
        {
            Globals.LogException(ex, StringDecoder.Decode("", 58192) + Name + StringDecoder.Decode("", 62670));
            return false;
        }
    }

    /// <summary>
    /// Integer read behind TryGetInteger, TryGetBoolean and their callers; it uses the same flag
    /// mapping as ReadFloat, and value stays 0 on failure.
    /// </summary>
    private unsafe bool ReadInteger(out long value, bool noVerify)
    {
        value = 0L;

        try
        {
            nuint size = (UIntPtr)sizeof(long);
            ValueKind kind = ValueKind.Int64;
            OptionFlags flags = (noVerify ? OptionFlags.Writable : OptionFlags.None);
            long number = 0L;

            GenApiStatus status = GenApiNative.NodeGetValue(handle, flags, ref kind, (IntPtr)(&number), ref size);

            if (status != GenApiStatus.Success)
            {
                Globals.LogError(status, StringDecoder.Decode("", 58831), StringDecoder.Decode("", 61442) + Name + StringDecoder.Decode("", 61222));
                return false;
            }

            value = number;
            Globals.LogMessage(string.Format(StringDecoder.Decode("", 57787), Name, value));
            
            return true;
        }
        catch (Exception ex)
        {
            Globals.LogException(ex, StringDecoder.Decode("", 61442) + Name + StringDecoder.Decode("", 61222));
            return false;
        }
    }

    /// <summary>
    /// Reads into the node's shared buffer first. If the reported size reaches the buffer's size,
    /// the value may not have fit, so the size is queried again with a null pointer and the value
    /// is read into a temporary buffer of that size. For example, a value needing 1500 bytes
    /// reports at least 1024 on the first call, then 1500, and is reread into a 1500-byte buffer.
    /// </summary>
    private bool ReadString(out string value, bool noVerify)
    {
        value = string.Empty;

        try
        {
            ValueKind kind = ValueKind.String;
            OptionFlags flags = (noVerify ? OptionFlags.Writable : OptionFlags.None);
            nuint size = buffer.Size;
            GenApiStatus status = GenApiNative.NodeGetValue(handle, flags, ref kind, buffer.Pointer, ref size);

            if (status != GenApiStatus.Success)
            {
                Globals.LogError(status, StringDecoder.Decode("", 63465), StringDecoder.Decode("", 59740) + Name + StringDecoder.Decode("", 61707));
                return false;
            }

            // A size equal to the buffer size counts as possibly truncated too, because no room
            // was left to show the value ended there.
            if ((uint)size >= (uint)buffer.Size)
            {
                size = UIntPtr.Zero;
                status = GenApiNative.NodeGetValue(handle, flags, ref kind, IntPtr.Zero, ref size);

                if (status != GenApiStatus.Success)
                {
                    Globals.LogError(status, StringDecoder.Decode("", 63465), StringDecoder.Decode("", 59740) + Name + StringDecoder.Decode("", 61707));
                    return false;
                }

                using (NativeBuffer largeBuffer = new NativeBuffer(size))
                {
                    status = GenApiNative.NodeGetValue(handle, flags, ref kind, largeBuffer.Pointer, ref size);

                    if (status != GenApiStatus.Success)
                    {
                        Globals.LogError(status, StringDecoder.Decode("", 63465), StringDecoder.Decode("", 59740) + Name + StringDecoder.Decode("", 61707));
                        return false;
                    }

                    value = nodeMap.Api.ReadString(largeBuffer.Pointer, (int)size, true);
                }
            }
            else
            {
                // Decoding goes through the map's Api with the byte count returned by the native
                // call.
                value = nodeMap.Api.ReadString(buffer.Pointer, (int)size, true);
            }

            Globals.LogMessage(string.Format(StringDecoder.Decode("", 59816), Name, value));
            return true;
        }
        catch (Exception ex)
        {
            Globals.LogException(ex, StringDecoder.Decode("", 59740) + Name + StringDecoder.Decode("", 61707));
            return false;
        }
    }

    /// <summary>
    /// The address of the value parameter is passed directly, since parameters are locals and do
    /// not move; the size is 8 bytes.
    /// </summary>
    private unsafe bool WriteFloat(double value)
    {
        try
        {
            nuint size = (UIntPtr)sizeof(double);

            var status = GenApiNative.NodeSetValue(handle, OptionFlags.Readable, ValueKind.Float64, (IntPtr)(&value), size);

            if (status != GenApiStatus.Success)
            {
                Globals.LogError(status, StringDecoder.Decode("", 60205), StringDecoder.Decode("", 60768) + Name + StringDecoder.Decode("", 60463));
                return false;
            }
            
            return true;
        }
        catch (Exception ex)
        {
            Globals.LogException(ex, StringDecoder.Decode("", 60768) + Name + StringDecoder.Decode("", 60463));
            return false;
        }
    }

    private unsafe bool WriteInteger(long value)
    {
        try
        {
            nuint size = (UIntPtr)sizeof(long);

            var status = GenApiNative.NodeSetValue(handle, OptionFlags.Readable, ValueKind.Int64, (IntPtr)(&value), size);

            if (status != GenApiStatus.Success)
            {
                Globals.LogError(status, StringDecoder.Decode("", 62194), StringDecoder.Decode("", 57873) + Name + StringDecoder.Decode("", 59875));
                return false;
            }
            
            return true;
        }
        catch (Exception ex)
        {
            Globals.LogException(ex, StringDecoder.Decode("", 57873) + Name + StringDecoder.Decode("", 59875));
            return false;
        }
    }

    /// <summary>
    /// The value is encoded as UTF-8 or ASCII according to the map's Api.StringEncoding, and
    /// Encoding.ASCII turns characters it cannot encode into '?'. The byte count passed excludes
    /// any terminator, because GetBytes adds none. A null value throws inside the try block and
    /// returns false.
    /// </summary>
    private unsafe bool WriteString(string value)
    {
        try
        {
            byte[] bytes = null!;

            if (nodeMap.Api.StringEncoding == CharEncoding.Utf8)
            {
                bytes = Encoding.UTF8.GetBytes(value);
            }
            else
            {
                bytes = Encoding.ASCII.GetBytes(value);
            }

            // For an empty string the array has zero elements, so fixed yields a null pointer and
            // the native call receives a zero pointer with length 0.
            fixed (byte* pointer = bytes)
            {
                var status = GenApiNative.NodeSetValue(handle, OptionFlags.Readable, ValueKind.String, (IntPtr)(pointer), (nuint)bytes.Length);

                if (status != GenApiStatus.Success)
                {
                    Globals.LogError(status, StringDecoder.Decode("", 60210), StringDecoder.Decode("", 58628) + Name + StringDecoder.Decode("", 58637));
                    return false;
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            Globals.LogException(ex, StringDecoder.Decode("", 58628) + Name + StringDecoder.Decode("", 58637));
            return false;
        }
    }

    /// <summary>
    /// The indexer throws for an unknown name; GetNodes filters names through ContainsKey before
    /// calling this.
    /// </summary>
    private FeatureNode LookupNode(string nodeName)
    {
        return nodeMap.NodesByName[nodeName];
    }
}
