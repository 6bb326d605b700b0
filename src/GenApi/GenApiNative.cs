/*
 * Declares the enums, handle structs and Cdecl delegate types that mirror the native GenApi
 * library's C interface, and binds them at run time. The static constructor of GenApiNative loads
 * the library through NativeLoader once and resolves each delegate field. Other code calls the
 * node-level delegates directly. Map-level calls go through small wrappers that adapt arguments,
 * such as pinning chunk descriptors or sizing the node-name list. Status codes come back as
 * GenApiStatus, where zero alone means success.
 */
using System;
using System.Runtime.InteropServices;
using EvvoVik.GenApi;

/// <summary>
/// Status returned by the GenApi library.
/// </summary>
internal enum GenApiStatus
{
    /// <summary>
    /// Zero is the only success value and every failure is negative; GetNodeNames compares against
    /// Success alone.
    /// </summary>
    Success = 0,
    Error = -1,
    InvalidHandle = -2,
    InvalidArgument = -3,
    NotImplemented = -4,
    NotFound = -5,
    AccessDenied = -6,
    Timeout = -7,
    Busy = -8,
    OutOfMemory = -9
}

/// <summary>
/// Node information that can be queried from the GenApi library.
/// </summary>
internal enum Feature
{
    Value1 = 0, Value2 = 1, Value3 = 2, Value4 = 3, Value5 = 4, Value6 = 5, Value7 = 6, Value8 = 7, Value9 = 8,
    Value10 = 9, Value11 = 10, Value12 = 11, Value13 = 12, Value14 = 13, Value15 = 14, Value16 = 15, Value17 = 16,
    Value18 = 17, Value19 = 18, Value20 = 19, Value21 = 20, Value22 = 21, Value23 = 22, Value24 = 23, Value25 = 24,
    Value26 = 25, Value27 = 26, Value28 = 27, Value29 = 28, Value30 = 29,
    /// <summary>
    /// These names reuse the numbers of the Value members, so Name and Value1 are both 0, and
    /// turning such a value into text may show either name.
    /// </summary>
    Name = 0, AccessMode = 1, Visibility = 3, Maximum = 4, Minimum = 5, Increment = 6, Unit = 7, Description = 8,
    ToolTip = 9, Representation = 10, DisplayName = 14, EventId = 17, PrincipalInterface = 20, IsSelector = 27,
    ChunkId = 29
}

/// <summary>
/// Node lists that can be queried from the GenApi library.
/// </summary>
internal enum ListSelector
{
    Value1 = 0, Value2 = 1, Value3 = 2, Value4 = 3, Value5 = 4, Value6 = 5, Value7 = 6, Value8 = 7, Value9 = 8,
    Value10 = 9, Value11 = 10, Value12 = 11,
    /// <summary>
    /// Same aliasing as in Feature: Features shares 0 with Value1 and Parents shares 11 with
    /// Value12.
    /// </summary>
    Features = 0, Entries = 1, Selecting = 3, Selected = 4, Depending = 8, Parents = 11
}

/// <summary>
/// Kind of a feature node.
/// </summary>
internal enum FeatureKind
{
    /// <summary>
    /// The members take implicit values in declaration order, so Boolean is 0, Category 7 and
    /// Unknown 8. FeatureMap.WrapFeature turns any kind missing from its switch, such as Unknown,
    /// into an InvalidFeature.
    /// </summary>
    Boolean, Command, Enumeration, EnumEntry, Float, Integer, String, Category,
    // The kind that NodeMap leaves out: a node that is no feature.
    Unknown
}

/// <summary>
/// Type of a GenApi node.
/// </summary>
internal enum NodeType
{
    /// <summary>
    /// The register-backed types StringReg, IntReg and FloatReg are separate values from String,
    /// Integer and Float, so a branch on the type has to list both.
    /// </summary>
    Other = 0,
    String = 1,
    StringReg = 2,
    Integer = 3,
    IntReg = 4,
    Boolean = 5,
    Command = 6,
    Float = 7,
    FloatReg = 8,
    Enumeration = 9,
    EnumEntry = 10,
    Category = 11
}

/// <summary>
/// Kind of a value exchanged with the GenApi library.
/// </summary>
internal enum ValueKind
{
    /// <summary>
    /// NodeGetValue and NodeGetInfo take the kind by ref so the library can report what it wrote
    /// into the buffer. NodeSetValue takes it by value to state what the buffer holds.
    /// </summary>
    String = 0,
    Int64 = 1,
    Float64 = 2
}

internal enum OptionFlags
{
    /// <summary>
    /// Readable and Writable are distinct powers of two, so a caller can OR them together.
    /// </summary>
    None = 0,
    Readable = 1,
    Writable = 2
}

internal enum SingleValue
{
    /// <summary>
    /// The only member, passed as the type argument of NodeRegisterCallback.
    /// </summary>
    Default = 0
}

/// <summary>
/// Whether a description is zipped.
/// </summary>
internal enum Switch
{
    /// <summary>
    /// Passed as the zipped argument of CreateNodeMapFromMemory.
    /// </summary>
    Off = 0,
    On = 1
}

/// <summary>
/// A default value has a zero Handle, which is what GetNode returns if the library writes nothing
/// into it.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct NodeHandle
{
    public IntPtr Handle;
    public NodeType Type;
}

/// <summary>
/// Giving the map pointer a struct of its own keeps map, port and node handles from being mixed up
/// at compile time.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct NodeMapHandle
{
    public IntPtr Handle;
}

[StructLayout(LayoutKind.Sequential)]
internal struct PortHandle
{
    public IntPtr Handle;
}

/// <summary>
/// Separator of the node lists returned by the GenApi library.
/// </summary>
internal static class NodeList
{
    /// <summary>
    /// GetNodeNames splits on these and drops empty entries, so a list of Width, newline, Height,
    /// newline yields just the two names.
    /// </summary>
    internal static readonly char[] Separators = { '\n', '\0' };
}

/// <summary>
/// Binding to the native GenApi library, loaded through <see cref="NativeLoader"/> like a producer.
/// </summary>
internal static class GenApiNative
{
    /// <summary>
    /// The node-level entry points are exposed as fields and called directly elsewhere. The
    /// map-level ones below are private and reached only through this class's wrapper methods.
    /// </summary>
    internal static readonly PGenApiNodeGetValue NodeGetValue;
    internal static readonly PGenApiNodeSetValue NodeSetValue;
    internal static readonly PGenApiNodeGetInfo NodeGetInfo;
    internal static readonly PGenApiNodeGetList NodeGetList;
    internal static readonly PGenApiNodeRegisterCallback NodeRegisterCallback;
    internal static readonly PGenApiNodeDeregisterCallback NodeDeregisterCallback;
    internal static readonly PGenApiNodeInvalidate NodeInvalidate;
    private static readonly PGenApiCreateNodeMapFromMemory createNodeMap;
    private static readonly PGenApiDestroyNodeMap destroyNodeMap;
    private static readonly PGenApiGetNodeNames getNodeNames;
    private static readonly PGenApiGetNode getNode;
    private static readonly PGenApiConnectPort connectPort;
    private static readonly PGenApiAttachBuffer attachBuffer;
    private static readonly PGenApiDetachBuffer detachBuffer;
    private static readonly PGenApiDeliverEvent deliverEvent;

    /// <summary>
    /// Runs once, before the first use of any member. If the library cannot be loaded it logs and
    /// returns, leaving every delegate field null, so any later call through them throws
    /// NullReferenceException.
    /// </summary>
    static GenApiNative()
    {
        IntPtr library = NativeLoader.LoadLibrary("GenApi");
        if (library == IntPtr.Zero)
        {
            Globals.LogMessage("Cannot load the GenApi library");
            return;
        }

        NodeGetValue = NativeLoader.GetFunction<PGenApiNodeGetValue>(library, false);
        NodeSetValue = NativeLoader.GetFunction<PGenApiNodeSetValue>(library, false);
        NodeGetInfo = NativeLoader.GetFunction<PGenApiNodeGetInfo>(library, false);
        NodeGetList = NativeLoader.GetFunction<PGenApiNodeGetList>(library, false);
        NodeRegisterCallback = NativeLoader.GetFunction<PGenApiNodeRegisterCallback>(library, false);
        NodeDeregisterCallback = NativeLoader.GetFunction<PGenApiNodeDeregisterCallback>(library, false);
        NodeInvalidate = NativeLoader.GetFunction<PGenApiNodeInvalidate>(library, false);
        createNodeMap = NativeLoader.GetFunction<PGenApiCreateNodeMapFromMemory>(library, false);
        destroyNodeMap = NativeLoader.GetFunction<PGenApiDestroyNodeMap>(library, false);
        getNodeNames = NativeLoader.GetFunction<PGenApiGetNodeNames>(library, false);
        getNode = NativeLoader.GetFunction<PGenApiGetNode>(library, false);
        connectPort = NativeLoader.GetFunction<PGenApiConnectPort>(library, false);
        attachBuffer = NativeLoader.GetFunction<PGenApiAttachBuffer>(library, false);
        detachBuffer = NativeLoader.GetFunction<PGenApiDetachBuffer>(library, false);
        deliverEvent = NativeLoader.GetFunction<PGenApiDeliverEvent>(library, false);
    }

    internal static GenApiStatus CreateNodeMapFromMemory(IntPtr data, UIntPtr size, Switch zipped, ref NodeMapHandle map)
    {
        return createNodeMap(data, size, zipped, ref map);
    }

    internal static GenApiStatus DestroyNodeMap(NodeMapHandle map)
    {
        return destroyNodeMap(map);
    }

    /// <summary>
    /// Asks twice: first with no buffer so the library reports the needed size, then into a
    /// NativeBuffer of that size. Either failure is logged and yields an empty array, and the using
    /// disposes the buffer on both paths.
    /// </summary>
    internal static string[] GetNodeNames(NodeMapHandle map)
    {
        UIntPtr size = UIntPtr.Zero;
        GenApiStatus status = getNodeNames(map, IntPtr.Zero, ref size);
        if (status != GenApiStatus.Success)
        {
            Globals.LogError(status, "GenApiGetNodeNames", "GenApiNative.GetNodeNames");
            return Array.Empty<string>();
        }

        using (NativeBuffer names = new NativeBuffer(size))
        {
            status = getNodeNames(map, names.Pointer, ref size);
            if (status != GenApiStatus.Success)
            {
                Globals.LogError(status, "GenApiGetNodeNames", "GenApiNative.GetNodeNames");
                return Array.Empty<string>();
            }

            return Marshal.PtrToStringAnsi(names.Pointer).Split(NodeList.Separators, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    internal static NodeHandle GetNode(NodeMapHandle map, string name)
    {
        // No status is returned, so callers can tell a failed lookup only by the node, which keeps
        // its default zero Handle when the library writes nothing.
        NodeHandle node = default(NodeHandle);
        getNode(map, name, ref node);
        return node;
    }

    /// <summary>
    /// read, write and accessMode are marshalled into native function pointers. The delegates must
    /// stay referenced for as long as the library may call them, since a collected delegate leaves
    /// a dangling pointer.
    /// </summary>
    internal static GenApiStatus NodeMapConnectPort(NodeMapHandle map, string portName, PortHandle port, PGenApiTLPortRead read, PGenApiTLPortWrite write, PGenApiTLPortGetAccessMode accessMode)
    {
        return connectPort(map, portName, port, read, write, accessMode);
    }

    internal static unsafe GenApiStatus AttachBuffer(NodeMapHandle map, ElementHolder chunks, IntPtr memory)
    {
        // fixed pins the descriptor array only while the native call runs, and yields a null
        // pointer with a count of 0 for an empty array. memory is passed through unchanged.
        fixed (SingleChunkData* pointer = chunks.Elements)
        {
            return attachBuffer(map, (IntPtr)pointer, (UIntPtr)chunks.Elements.Length, memory);
        }
    }

    internal static GenApiStatus DetachBuffer(NodeMapHandle map)
    {
        return detachBuffer(map);
    }

    /// <summary>
    /// The arguments are reordered for deliverEvent, which takes the id before the data. A null
    /// data array throws at data.Length before any native call.
    /// </summary>
    internal static GenApiStatus WriteRegister(NodeMapHandle map, byte[] data, ulong eventId)
    {
        return deliverEvent(map, eventId, data, (UIntPtr)data.Length);
    }
}

namespace EvvoVik.GenApi
{
    /// <summary>
    /// Access to a port, as the GenApi library asks it of the port adapter.
    /// </summary>
    internal enum PortAccess
    {
        None = 0,
        ReadWrite = 3
    }

    /// <summary>
    /// Every delegate here uses Cdecl, which must match how the library's exports are called, or
    /// arguments and the stack are handled wrongly.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiNodeCallback(NodeHandle node, IntPtr userData);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiTLPortRead(PortHandle port, long address, IntPtr buffer, long size);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiTLPortWrite(PortHandle port, long address, IntPtr buffer, long size);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiTLPortGetAccessMode(PortHandle port, ref PortAccess accessMode);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiCreateNodeMapFromMemory(IntPtr data, UIntPtr size, Switch zipped, ref NodeMapHandle map);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiDestroyNodeMap(NodeMapHandle map);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiGetNodeNames(NodeMapHandle map, IntPtr buffer, ref UIntPtr size);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiGetNode(NodeMapHandle map, string name, ref NodeHandle node);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiConnectPort(NodeMapHandle map, string portName, PortHandle port, PGenApiTLPortRead read, PGenApiTLPortWrite write, PGenApiTLPortGetAccessMode accessMode);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiNodeGetInfo(NodeHandle node, Feature info, ref ValueKind kind, IntPtr buffer, ref UIntPtr size);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiNodeGetList(NodeHandle node, ListSelector list, IntPtr buffer, ref UIntPtr size);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiNodeGetValue(NodeHandle node, OptionFlags flags, ref ValueKind kind, IntPtr buffer, ref UIntPtr size);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiNodeSetValue(NodeHandle node, OptionFlags flags, ValueKind kind, IntPtr buffer, UIntPtr size);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiNodeInvalidate(NodeHandle node);
    /// <summary>
    /// The long context written back through ref has the type that NodeDeregisterCallback takes to
    /// name a registration.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiNodeRegisterCallback(NodeHandle node, SingleValue type, PGenApiNodeCallback callback, IntPtr userData, ref long context);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiNodeDeregisterCallback(NodeHandle node, long context);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiAttachBuffer(NodeMapHandle map, IntPtr chunks, UIntPtr count, IntPtr memory);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiDetachBuffer(NodeMapHandle map);
    /// <summary>
    /// The byte array is marshalled as a pointer to its data, with its length passed separately as
    /// size.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiDeliverEvent(NodeMapHandle map, ulong eventId, byte[] data, UIntPtr size);
}
