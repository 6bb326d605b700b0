using System;
using System.Runtime.InteropServices;
using EvvoVik.GenApi;

/// <summary>
/// Status returned by the GenApi library.
/// </summary>
internal enum GenApiStatus
{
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
/// Node information that can be queried from the GenApi library. The letters FeatureNode reads:
/// a name, b access mode, d visibility, e maximum, f minimum, g increment, h unit, i description,
/// j tooltip, k representation, o display name, r event id, u interface type, ab is-selector,
/// ae chunk id.
/// </summary>
internal enum Feature
{
    Value1 = 0, Value2 = 1, Value3 = 2, Value4 = 3, Value5 = 4, Value6 = 5, Value7 = 6, Value8 = 7, Value9 = 8,
    Value10 = 9, Value11 = 10, Value12 = 11, Value13 = 12, Value14 = 13, Value15 = 14, Value16 = 15, Value17 = 16,
    Value18 = 17, Value19 = 18, Value20 = 19, Value21 = 20, Value22 = 21, Value23 = 22, Value24 = 23, Value25 = 24,
    Value26 = 25, Value27 = 26, Value28 = 27, Value29 = 28, Value30 = 29,
    a = 0, b = 1, d = 3, e = 4, f = 5, g = 6, h = 7, i = 8, j = 9, k = 10, o = 14, r = 17, u = 20, ab = 27, ae = 29
}

/// <summary>
/// Node lists that can be queried from the GenApi library.
/// </summary>
internal enum ListSelector
{
    Value1 = 0, Value2 = 1, Value3 = 2, Value4 = 3, Value5 = 4, Value6 = 5, Value7 = 6, Value8 = 7, Value9 = 8,
    Value10 = 9, Value11 = 10, Value12 = 11,
    a = 0, b = 1, d = 3, e = 4, i = 8, l = 11
}

/// <summary>
/// Kind of a feature node.
/// </summary>
internal enum FeatureKind
{
    a, b, c, d, e, f, g, h, i,
    Enumeration = c,
    // The kind that NodeMap leaves out: a node that is no feature. Category nodes are h.
    Category = i
}

/// <summary>
/// Type of a GenApi node.
/// </summary>
internal enum Capabilities
{
    None = 0,
    Polling = 1,
    PollingAll = 2,
    ReadWriteFull = 3,
    ReadWriteAll = 4,
    Events = 5,
    EventsAll = 6,
    Streaming = 7,
    StreamingAll = 8,
    Chunks = 9,
    ChunksAll = 10,
    Callbacks = 11
}

/// <summary>
/// Kind of a value exchanged with the GenApi library: None a string, Input an int64, Output a float64.
/// </summary>
internal enum ParameterKind
{
    None = 0,
    Input = 1,
    Output = 2
}

internal enum OptionFlags
{
    None = 0,
    Readable = 1,
    Writable = 2
}

internal enum SingleValue
{
    Default = 0
}

/// <summary>
/// Whether a description is zipped.
/// </summary>
internal enum Switch
{
    Off = 0,
    On = 1
}

[StructLayout(LayoutKind.Sequential)]
internal struct NodeHandle
{
    public IntPtr Handle;
    public Capabilities Capabilities;
}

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
internal static class k
{
    internal static readonly char[] gs = { '\n', '\0' };
}

/// <summary>
/// Binding to the native GenApi library, loaded through <see cref="NativeLoader"/> like a producer.
/// </summary>
internal static class GenApiNative
{
    internal static readonly PGenApiNodeGetValue r;
    internal static readonly PGenApiNodeSetValue s;
    internal static readonly PGenApiNodeGetInfo t;
    internal static readonly PGenApiNodeGetList u;
    internal static readonly PGenApiNodeRegisterCallback v;
    internal static readonly PGenApiNodeDeregisterCallback w;
    internal static readonly PGenApiNodeInvalidate x;
    private static readonly PGenApiCreateNodeMapFromMemory createNodeMap;
    private static readonly PGenApiDestroyNodeMap destroyNodeMap;
    private static readonly PGenApiGetNodeNames getNodeNames;
    private static readonly PGenApiGetNode getNode;
    private static readonly PGenApiConnectPort connectPort;
    private static readonly PGenApiAttachBuffer attachBuffer;
    private static readonly PGenApiDetachBuffer detachBuffer;
    private static readonly PGenApiDeliverEvent deliverEvent;

    static GenApiNative()
    {
        IntPtr library = NativeLoader.LoadLibrary("GenApi");
        if (library == IntPtr.Zero)
        {
            Globals.LogMessage("Cannot load the GenApi library");
            return;
        }

        r = NativeLoader.GetFunction<PGenApiNodeGetValue>(library, false);
        s = NativeLoader.GetFunction<PGenApiNodeSetValue>(library, false);
        t = NativeLoader.GetFunction<PGenApiNodeGetInfo>(library, false);
        u = NativeLoader.GetFunction<PGenApiNodeGetList>(library, false);
        v = NativeLoader.GetFunction<PGenApiNodeRegisterCallback>(library, false);
        w = NativeLoader.GetFunction<PGenApiNodeDeregisterCallback>(library, false);
        x = NativeLoader.GetFunction<PGenApiNodeInvalidate>(library, false);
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

    internal static string[] GetNodeNames(NodeMapHandle map)
    {
        UIntPtr size = UIntPtr.Zero;
        GenApiStatus status = getNodeNames(map, IntPtr.Zero, ref size);
        if (status != GenApiStatus.Success)
        {
            Globals.LogError(status, "GenApiGetNodeNames", "GenApiNative.GetNodeNames", true);
            return Array.Empty<string>();
        }

        using (NativeBuffer names = new NativeBuffer(size))
        {
            status = getNodeNames(map, names.Pointer, ref size);
            if (status != GenApiStatus.Success)
            {
                Globals.LogError(status, "GenApiGetNodeNames", "GenApiNative.GetNodeNames", true);
                return Array.Empty<string>();
            }

            return Marshal.PtrToStringAnsi(names.Pointer).Split(k.gs, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    internal static NodeHandle GetNode(NodeMapHandle map, string name)
    {
        NodeHandle node = default(NodeHandle);
        getNode(map, name, ref node);
        return node;
    }

    internal static GenApiStatus NodeMapConnectPort(NodeMapHandle map, string portName, PortHandle port, PGenApiTLPortRead read, PGenApiTLPortWrite write, PGenApiTLPortGetAccessMode accessMode)
    {
        return connectPort(map, portName, port, read, write, accessMode);
    }

    internal static unsafe GenApiStatus AttachBuffer(NodeMapHandle map, ElementHolder chunks, IntPtr memory)
    {
        fixed (CallbackInfo* pointer = chunks.Elements)
        {
            return attachBuffer(map, (IntPtr)pointer, (UIntPtr)(uint)chunks.Elements.Length, memory);
        }
    }

    internal static GenApiStatus DetachBuffer(NodeMapHandle map)
    {
        return detachBuffer(map);
    }

    internal static GenApiStatus WriteRegister(NodeMapHandle map, byte[] data, ulong eventId)
    {
        return deliverEvent(map, eventId, data, (UIntPtr)(uint)data.Length);
    }
}

namespace EvvoVik.GenApi
{
    internal enum FeatureFlags
    {
        None = 0,
        Mask = 3
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiNodeCallback(NodeHandle node, IntPtr userData);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiTLPortRead(PortHandle port, long address, IntPtr buffer, long size);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiTLPortWrite(PortHandle port, long address, IntPtr buffer, long size);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiTLPortGetAccessMode(PortHandle port, ref FeatureFlags accessMode);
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
    internal delegate GenApiStatus PGenApiNodeGetInfo(NodeHandle node, Feature info, ref ParameterKind kind, IntPtr buffer, ref UIntPtr size);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiNodeGetList(NodeHandle node, ListSelector list, IntPtr buffer, ref UIntPtr size);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiNodeGetValue(NodeHandle node, OptionFlags flags, ref ParameterKind kind, IntPtr buffer, ref UIntPtr size);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiNodeSetValue(NodeHandle node, OptionFlags flags, ParameterKind kind, IntPtr buffer, UIntPtr size);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiNodeInvalidate(NodeHandle node);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiNodeRegisterCallback(NodeHandle node, SingleValue type, PGenApiNodeCallback callback, IntPtr userData, ref long context);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiNodeDeregisterCallback(NodeHandle node, long context);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiAttachBuffer(NodeMapHandle map, IntPtr chunks, UIntPtr count, IntPtr memory);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiDetachBuffer(NodeMapHandle map);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate GenApiStatus PGenApiDeliverEvent(NodeMapHandle map, ulong eventId, byte[] data, UIntPtr size);
}
