using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using EvvoVik;
using EvvoVik.GenApi;

internal sealed class FeatureNode : IDisposable
{
    private readonly NodeMap nodeMap;
    private readonly string name;
    private readonly NodeHandle handle;
    private CallbackAdapter callback = null;
    private FeatureNode[] cachedChildren = null;
    private NativeBuffer buffer = null!;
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
    private readonly string displayName;

    internal FeatureNode(NodeHandle a, string b, NodeMap c)
    {
        handle = a;
        nodeMap = c;
        name = b;

        switch (handle.Type)
        {
            case NodeType.String:
            case NodeType.StringReg:
                kind = FeatureKind.String;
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

        displayName = ReadDisplayName();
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

    public string DisplayName
    {
        get { return displayName; }
    }

    public bool Execute()
    {
        Globals.LogCall(StringDecoder.Decode("", 59931), new object[]{DisplayName});
        return isCommand && WriteInteger(1L);
    }

    public bool TryGetBoolean(out bool a, bool b)
    {
        Globals.LogCall(StringDecoder.Decode("", 62661), new object[]{DisplayName, b});

        if (isBoolean)
        {
            var c = ReadInteger(out long d, b);
            a = (d != 0L);
            return c;
        }

        a = false;
        return false;
    }

    public bool SetBoolean(bool a)
    {
        Globals.LogCall(StringDecoder.Decode("", 58210), new object[]{DisplayName, a});

        if (isBoolean)
        {
            long b = a?1L:0L;
            return WriteInteger(b);
        }

        return false;
    }

    public bool TryGetRegisterString(out string a, bool b)
    {
        Globals.LogCall(StringDecoder.Decode("", 59845), new object[]{DisplayName, b});

        if (isEnumeration)
        {
            return ReadString(out a, b);
        }

        a = string.Empty;
        return false;
    }

    public bool SetRegisterString(string a)
    {
        Globals.LogCall(StringDecoder.Decode("", 63275), new object[]{DisplayName, a});
        return isEnumeration && WriteString(a);
    }

    public double GetIncrement()
    {
        Globals.LogCall(StringDecoder.Decode("", 60986), new object[]{DisplayName});

        if (isFloat)
        {
            return GetFloatInfo(Feature.Increment);
        }

        return double.Epsilon;
    }

    public double GetMaximum()
    {
        Globals.LogCall(StringDecoder.Decode("", 59212), new object[]{DisplayName});

        if (isFloat)
        {
            return GetFloatInfo(Feature.Maximum);
        }

        return double.MaxValue;
    }

    public double GetMinimum()
    {
        Globals.LogCall(StringDecoder.Decode("", 57753), new object[]{DisplayName});

        if (isFloat)
        {
            return GetFloatInfo(Feature.Minimum);
        }

        return double.MinValue;
    }

    public bool TryGetFloat(out double a, bool b)
    {
        Globals.LogCall(StringDecoder.Decode("", 58637), new object[]{DisplayName, b});

        if (isFloat)
        {
            return ReadFloat(out a, b);
        }

        a = 0.0;
        return false;
    }

    public bool SetFloat(double a)
    {
        Globals.LogCall(StringDecoder.Decode("", 60059), new object[]{DisplayName, a});
        return isFloat && WriteFloat(a);
    }

    public long GetIntegerIncrement()
    {
        Globals.LogCall(StringDecoder.Decode("", 63605), new object[]{DisplayName});

        if (isInteger)
        {
            return GetIntegerInfo(Feature.Increment);
        }

        return 1L;
    }

    public long GetIntegerMaximum()
    {
        Globals.LogCall(StringDecoder.Decode("", 63179), new object[]{DisplayName});

        if (isInteger)
        {
            return GetIntegerInfo(Feature.Maximum);
        }

        return long.MaxValue;
    }

    public long GetIntegerMinimum()
    {
        Globals.LogCall(StringDecoder.Decode("", 60845), new object[]{DisplayName});

        if (isInteger)
        {
            return GetIntegerInfo(Feature.Minimum);
        }

        return long.MinValue;
    }

    public bool TryGetInteger(out long a, bool b)
    {
        Globals.LogCall(StringDecoder.Decode("", 58663), new object[]{DisplayName, b});

        if (isInteger)
        {
            return ReadInteger(out a, b);
        }

        a = 0L;
        return false;
    }

    public bool SetInteger(long a)
    {
        Globals.LogCall(StringDecoder.Decode("", 61937), new object[]{DisplayName, a});
        return isInteger && WriteInteger(a);
    }

    public bool TryGetString(out string a, bool b)
    {
        Globals.LogCall(StringDecoder.Decode("", 57988), new object[]{DisplayName, b});

        if (isString)
        {
            return ReadString(out a, b);
        }

        a = string.Empty;
        return false;
    }

    public bool SetString(string a)
    {
        Globals.LogCall(StringDecoder.Decode("", 62222), new object[]{DisplayName, a});
        return isString && WriteString(a);
    }

    public FeatureAccessModeInfo GetAccessMode()
    {
        Globals.LogCall(StringDecoder.Decode("", 63593), new object[]{DisplayName});
        int a = (int)GetIntegerInfo(Feature.AccessMode);

        switch (a)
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

    public string GetDescription()
    {
        Globals.LogCall(StringDecoder.Decode("", 61194), new object[]{DisplayName});
        return GetStringInfo(Feature.Description);
    }

    public string GetTooltip()
    {
        Globals.LogCall(StringDecoder.Decode("", 58380), new object[]{DisplayName});
        return GetStringInfo(Feature.DisplayName);
    }

    public string GetStringValue()
    {
        Globals.LogCall(StringDecoder.Decode("", 57973), new object[]{DisplayName});

        if (isEnumEntry)
        {
            if (ReadString(out string a, false))
            {
                return a;
            }
        }

        return string.Empty;
    }

    public bool HasDescription()
    {
        Globals.LogCall(StringDecoder.Decode("", 61438), new object[]{DisplayName});
        return !string.IsNullOrEmpty(GetStringInfo(Feature.Description));
    }

    public int GetLength()
    {
        Globals.LogCall(StringDecoder.Decode("", 58929), new object[]{DisplayName});
        return (int)GetIntegerInfo(Feature.PrincipalInterface);
    }

    public bool IsStreamable()
    {
        Globals.LogCall(StringDecoder.Decode("", 60160), new object[]{DisplayName});
        return false;
    }

    public FeatureRepresentationInfo GetRepresentation()
    {
        Globals.LogCall(StringDecoder.Decode("", 59961), new object[]{DisplayName});

        if (isInteger || isFloat)
        {
            return (FeatureRepresentationInfo)(int)GetIntegerInfo(Feature.Representation);
        }

        return FeatureRepresentationInfo.Linear;
    }

    public string GetUnit()
    {
        Globals.LogCall(StringDecoder.Decode("", 57788), new object[]{DisplayName});
        return GetStringInfo(Feature.ToolTip);
    }

    public string GetCategory()
    {
        Globals.LogCall(StringDecoder.Decode("", 60397), new object[]{DisplayName});
        return GetStringInfo(Feature.Unit);
    }

    public FeatureVisibilityInfo GetVisibility()
    {
        Globals.LogCall(StringDecoder.Decode("", 63706), new object[]{DisplayName});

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

    internal string GetSelectedName()
    {
        Globals.LogCall(StringDecoder.Decode("", 63044), new object[]{DisplayName});
        return GetStringInfo(Feature.ChunkId);
    }

    internal string GetInternalName()
    {
        Globals.LogCall(StringDecoder.Decode("", 62756), new object[]{DisplayName});
        return GetStringInfo(Feature.EventId);
    }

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

        Globals.LogCall(StringDecoder.Decode("", 61898), new object[]{DisplayName});

        return (GetIntegerInfo(Feature.IsSelector) != 0L);
    }

    private string ReadDisplayName()
    {
        string allbit = GetStringInfo(Feature.Name);
        int plus = allbit.IndexOf(NodeMap.NodePrefix);

        if (plus != -1)
        {
            allbit = allbit.Substring(plus + NodeMap.NodePrefix.Length);
        }

        return allbit;
    }

    public FeatureNode[] GetAllChildren()
    {
        Globals.LogCall(StringDecoder.Decode("", 63685), new object[]{DisplayName});
        return GetNodes(ListSelector.Depending);
    }

    public FeatureNode[] GetCachedChildren()
    {
        if (cachedChildren == null)
        {
            Globals.LogCall(StringDecoder.Decode("", 57801), new object[]{DisplayName});
            cachedChildren = GetNodes(ListSelector.Entries);
        }

        return cachedChildren;
    }

    public FeatureNode[] GetEnumEntries()
    {
        Globals.LogCall(StringDecoder.Decode("", 61997), new object[]{DisplayName});

        if (isCategory)
        {
            return GetNodes(ListSelector.Features);
        }
        
        return Array.Empty<FeatureNode>();
    }

    public FeatureNode[] GetListedChildren()
    {
        Globals.LogCall(StringDecoder.Decode("", 59261), new object[]{DisplayName});
        return GetNodes(ListSelector.Parents);
    }

    public FeatureNode[] GetSelectorChildren()
    {
        Globals.LogCall(StringDecoder.Decode("", 62348), new object[]{DisplayName});

        if (isSelector)
        {
            return GetNodes(ListSelector.Selected);
        }
        
        return Array.Empty<FeatureNode>();
    }

    public FeatureNode[] GetDependents()
    {
        Globals.LogCall(StringDecoder.Decode("", 63647), new object[]{DisplayName});
        return GetNodes(ListSelector.Selecting);
    }

    public void RegisterCallback(Action a)
    {
        Globals.LogCall(StringDecoder.Decode("", 57558), new object[]{DisplayName});

        if (callback != null)
        {
            UnregisterCallback();
        }

        try
        {
            if (a != null)
            {
                CallbackAdapter b = new CallbackAdapter(a);
                long c = RegisterNativeCallback(b.Callback);

                if (c != 0L)
                {
                    b.Context = c;
                    callback = b;
                }
            }
        }
        catch (Exception hm)
        {
            Globals.LogException(hm, string.Format(StringDecoder.Decode("", 63157), DisplayName));
        }
    }

    public void UnregisterCallback()
    {
        Globals.LogCall(StringDecoder.Decode("", 61801), new object[]{DisplayName});

        try
        {
            if (callback != null)
            {
                DeregisterNativeCallback(callback.Context);
                callback = null;
            }
        }
        catch (Exception a)
        {
            Globals.LogException(a, string.Format(StringDecoder.Decode("", 59272), DisplayName));
        }
    }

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

    public void Invalidate()
    {
        Globals.LogCall(StringDecoder.Decode("", 61025), new object[]{DisplayName});

        if (GenApiNative.NodeInvalidate == null)
        {
            return;
        }

        try
        {
            GenApiStatus a = GenApiNative.NodeInvalidate(handle);

            if (a != GenApiStatus.Success)
            {
                Globals.LogError(a, StringDecoder.Decode("", 63654), StringDecoder.Decode("", 58751) + DisplayName + StringDecoder.Decode("", 61806), true);
            }
        }
        catch (Exception b)
        {
            Globals.LogException(b, StringDecoder.Decode("", 58751) + DisplayName + StringDecoder.Decode("", 61806));
        }
    }

    private FeatureNode[] GetNodes(ListSelector a)
    {
        try
        {
            return GetNodeNames(a).Where(nodeMap.NodesByName.ContainsKey).Select(LookupNode).ToArray();
        }
        catch (Exception hm)
        {
            Globals.LogException(hm, string.Format(StringDecoder.Decode("", 57376), DisplayName));
            return Array.Empty<FeatureNode>();
        }
    }

    private string[] GetNodeNames(ListSelector a)
    {
        try
        {
            nuint b = new nuint();
            GenApiStatus c;

            c = GenApiNative.NodeGetList(handle, a, IntPtr.Zero, ref b);

            if (c != GenApiStatus.Success)
            {
                Globals.LogError(c, StringDecoder.Decode("", 59512), StringDecoder.Decode("", 63657) + DisplayName + StringDecoder.Decode("", 62213) + EnumTextExtensions.ToMarkText(a) + StringDecoder.Decode("", 62566), true);
                return Array.Empty<string>();
            }

            using (NativeBuffer d = new NativeBuffer(b))
            {
                c = GenApiNative.NodeGetList(handle, a, d.Pointer, ref b);

                if (c != GenApiStatus.Success)
                {
                    Globals.LogError(c, StringDecoder.Decode("", 59512), StringDecoder.Decode("", 63657) + DisplayName + StringDecoder.Decode("", 62213) + EnumTextExtensions.ToMarkText(a) + StringDecoder.Decode("", 62566), true);
                    return Array.Empty<string>();
                }

                string e = Marshal.PtrToStringAnsi(d.Pointer, (int)b);
                return e.Split(NodeList.Separators, StringSplitOptions.RemoveEmptyEntries);
            }
        }
        catch (Exception hm)
        {
            Globals.LogException(hm, StringDecoder.Decode("", 63657) + DisplayName + StringDecoder.Decode("", 62213) + EnumTextExtensions.ToMarkText(a) + StringDecoder.Decode("", 62566));
            return Array.Empty<string>();
        }
    }

    private void DeregisterNativeCallback(long a)
    {
        try
        {
            GenApiStatus b = GenApiNative.NodeDeregisterCallback(handle, a);

            if (b != GenApiStatus.Success)
            {
                Globals.LogError(b, StringDecoder.Decode("", 61316), StringDecoder.Decode("", 61284) + DisplayName + StringDecoder.Decode("", 57831), true);
            }
        }
        catch (Exception c)
        {
            Globals.LogException(c, StringDecoder.Decode("", 61284) + DisplayName + StringDecoder.Decode("", 57831));
        }
    }

    private long RegisterNativeCallback(PGenApiNodeCallback a)
    {
        try
        {
            long b = 0L;

            var c = GenApiNative.NodeRegisterCallback(handle, SingleValue.Default, a, IntPtr.Zero, ref b);

            if (c != GenApiStatus.Success)
            {
                Globals.LogError(c, StringDecoder.Decode("", 57366), StringDecoder.Decode("", 62915) + DisplayName + StringDecoder.Decode("", 63422), true);
                return 0L;
            }

            return b;
        }
        catch (Exception d)
        {
            Globals.LogException(d, StringDecoder.Decode("", 62915) + DisplayName + StringDecoder.Decode("", 63422));
            return 0L;
        }
    }

    private unsafe double GetFloatInfo(Feature a)
    {
        try
        {
            double b = 0.0;

            nuint c = (UIntPtr)sizeof(double);
            ParameterKind g = ParameterKind.Output;

            var d = GenApiNative.NodeGetInfo(handle, a, ref g, (IntPtr)(&b), ref c);
            
            if (d != GenApiStatus.Success)
            {
                Globals.LogError(d, StringDecoder.Decode("", 61900), StringDecoder.Decode("", 63437) + DisplayName + StringDecoder.Decode("", 63222) + EnumTextExtensions.ToFeatureText(a) + StringDecoder.Decode("", 58139), true);
                return 0.0;
            }
            
            return b;
        }
        catch (Exception e)
        {
            Globals.LogException(e, StringDecoder.Decode("", 63437) + DisplayName + StringDecoder.Decode("", 63222) + EnumTextExtensions.ToFeatureText(a) + StringDecoder.Decode("", 58139));
            return 0.0;
        }
    }

    private unsafe long GetIntegerInfo(Feature a)
    {
        try
        {
            long b = 0L;

            nuint c = (UIntPtr)sizeof(long);
            ParameterKind g = ParameterKind.Input;

            var d = GenApiNative.NodeGetInfo(handle, a, ref g, (IntPtr)(&b), ref c);
            
            if (d != GenApiStatus.Success)
            {
                Globals.LogError(d, StringDecoder.Decode("", 58759), StringDecoder.Decode("", 59010) + DisplayName + StringDecoder.Decode("", 57464) + EnumTextExtensions.ToFeatureText(a) + StringDecoder.Decode("", 60301), true);
                return 0L;
            }
            
            return b;
        }
        catch (Exception e)
        {
            Globals.LogException(e, StringDecoder.Decode("", 59010) + DisplayName + StringDecoder.Decode("", 57464) + EnumTextExtensions.ToFeatureText(a) + StringDecoder.Decode("", 60301));
            return 0L;
        }
    }

    private string GetStringInfo(Feature a)
    {
        try
        {
            nuint b = UIntPtr.Zero;
            ParameterKind c = ParameterKind.None;
            GenApiStatus d;

            d = GenApiNative.NodeGetInfo(handle, a, ref c, IntPtr.Zero, ref b);

            if (d != GenApiStatus.Success)
            {
                Globals.LogError(d, StringDecoder.Decode("", 57696), StringDecoder.Decode("", 58879) + DisplayName + StringDecoder.Decode("", 62041) + EnumTextExtensions.ToFeatureText(a) + StringDecoder.Decode("", 61032), true);
                return string.Empty;
            }

            using (NativeBuffer e = new NativeBuffer(b))
            {
                d = GenApiNative.NodeGetInfo(handle, a, ref c, e.Pointer, ref b);

                if (d != GenApiStatus.Success)
                {
                    Globals.LogError(d, StringDecoder.Decode("", 57696), StringDecoder.Decode("", 58879) + DisplayName + StringDecoder.Decode("", 62041) + EnumTextExtensions.ToFeatureText(a) + StringDecoder.Decode("", 61032), true);
                    return string.Empty;
                }

                string f = Marshal.PtrToStringAnsi(e.Pointer, (int)b);
                return f.TrimEnd('\0');
            }
        }
        catch (Exception hm)
        {
            Globals.LogException(hm, StringDecoder.Decode("", 58879) + DisplayName + StringDecoder.Decode("", 62041) + EnumTextExtensions.ToFeatureText(a));
            return string.Empty;
        }
    }

    private unsafe bool ReadFloat(out double a, bool b)
    {
        a = 0.0;

        try
        {
            nuint c = (UIntPtr)sizeof(double);
            ParameterKind d = ParameterKind.Output;
            OptionFlags e = (b ? OptionFlags.Writable : OptionFlags.None);
            double f = 0.0;

            GenApiStatus g = GenApiNative.NodeGetValue(handle, e, ref d, (IntPtr)(&f), ref c);

            if (g != GenApiStatus.Success)
            {
                Globals.LogError(g, StringDecoder.Decode("", 63710), StringDecoder.Decode("", 58192) + DisplayName + StringDecoder.Decode("", 62670), true);
                return false;
            }

            a = f;
            Globals.LogMessage(string.Format(StringDecoder.Decode("", 58146), DisplayName, a));
            
            return true;
        }
        catch (Exception hm)
        {
            Globals.LogException(hm, StringDecoder.Decode("", 58192) + DisplayName + StringDecoder.Decode("", 62670));
            return false;
        }
    }

    private unsafe bool ReadInteger(out long a, bool b)
    {
        a = 0L;

        try
        {
            nuint c = (UIntPtr)sizeof(long);
            ParameterKind d = ParameterKind.Input;
            OptionFlags e = (b ? OptionFlags.Writable : OptionFlags.None);
            long f = 0L;

            GenApiStatus g = GenApiNative.NodeGetValue(handle, e, ref d, (IntPtr)(&f), ref c);

            if (g != GenApiStatus.Success)
            {
                Globals.LogError(g, StringDecoder.Decode("", 58831), StringDecoder.Decode("", 61442) + DisplayName + StringDecoder.Decode("", 61222), true);
                return false;
            }

            a = f;
            Globals.LogMessage(string.Format(StringDecoder.Decode("", 57787), DisplayName, a));
            
            return true;
        }
        catch (Exception hm)
        {
            Globals.LogException(hm, StringDecoder.Decode("", 61442) + DisplayName + StringDecoder.Decode("", 61222));
            return false;
        }
    }

    private bool ReadString(out string a, bool b)
    {
        a = string.Empty;

        try
        {
            ParameterKind c = ParameterKind.None;
            OptionFlags d = (b ? OptionFlags.Writable : OptionFlags.None);
            nuint e = buffer.Size;
            GenApiStatus f = GenApiNative.NodeGetValue(handle, d, ref c, buffer.Pointer, ref e);

            if (f != GenApiStatus.Success)
            {
                Globals.LogError(f, StringDecoder.Decode("", 63465), StringDecoder.Decode("", 59740) + DisplayName + StringDecoder.Decode("", 61707), true);
                return false;
            }

            if ((uint)e >= (uint)buffer.Size)
            {
                e = UIntPtr.Zero;
                f = GenApiNative.NodeGetValue(handle, d, ref c, IntPtr.Zero, ref e);

                if (f != GenApiStatus.Success)
                {
                    Globals.LogError(f, StringDecoder.Decode("", 63465), StringDecoder.Decode("", 59740) + DisplayName + StringDecoder.Decode("", 61707), true);
                    return false;
                }

                using (NativeBuffer g = new NativeBuffer(e))
                {
                    d = OptionFlags.None;
                    f = GenApiNative.NodeGetValue(handle, d, ref c, g.Pointer, ref e);

                    if (f != GenApiStatus.Success)
                    {
                        Globals.LogError(f, StringDecoder.Decode("", 63465), StringDecoder.Decode("", 59740) + DisplayName + StringDecoder.Decode("", 61707), true);
                        return false;
                    }

                    a = nodeMap.Api.ReadString(g.Pointer, (int)e, true);
                }
            }
            else
            {
                a = nodeMap.Api.ReadString(buffer.Pointer, (int)e, true);
            }

            Globals.LogMessage(string.Format(StringDecoder.Decode("", 59816), DisplayName, a));
            return true;
        }
        catch (Exception hm)
        {
            Globals.LogException(hm, StringDecoder.Decode("", 59740) + DisplayName + StringDecoder.Decode("", 61707));
            return false;
        }
    }

    private unsafe bool WriteFloat(double a)
    {
        try
        {
            nuint b = (UIntPtr)sizeof(double);

            var c = GenApiNative.NodeSetValue(handle, OptionFlags.Readable, ParameterKind.Output, (IntPtr)(&a), b);

            if (c != GenApiStatus.Success)
            {
                Globals.LogError(c, StringDecoder.Decode("", 60205), StringDecoder.Decode("", 60768) + DisplayName + StringDecoder.Decode("", 60463), true);
                return false;
            }
            
            return true;
        }
        catch (Exception d)
        {
            Globals.LogException(d, StringDecoder.Decode("", 60768) + DisplayName + StringDecoder.Decode("", 60463));
            return false;
        }
    }

    private unsafe bool WriteInteger(long a)
    {
        try
        {
            nuint b = (UIntPtr)sizeof(long);

            var c = GenApiNative.NodeSetValue(handle, OptionFlags.Readable, ParameterKind.Input, (IntPtr)(&a), b);

            if (c != GenApiStatus.Success)
            {
                Globals.LogError(c, StringDecoder.Decode("", 62194), StringDecoder.Decode("", 57873) + DisplayName + StringDecoder.Decode("", 59875), true);
                return false;
            }
            
            return true;
        }
        catch (Exception d)
        {
            Globals.LogException(d, StringDecoder.Decode("", 57873) + DisplayName + StringDecoder.Decode("", 59875));
            return false;
        }
    }

    private unsafe bool WriteString(string a)
    {
        try
        {
            byte[] b = null!;

            if (nodeMap.Api.StringEncoding == ToggleState.On)
            {
                b = Encoding.UTF8.GetBytes(a);
            }
            else
            {
                b = Encoding.ASCII.GetBytes(a);
            }

            fixed (byte* c = b)
            {
                var d = GenApiNative.NodeSetValue(handle, OptionFlags.Readable, ParameterKind.None, (IntPtr)(c), (nuint)b.Length);

                if (d != GenApiStatus.Success)
                {
                    Globals.LogError(d, StringDecoder.Decode("", 60210), StringDecoder.Decode("", 58628) + DisplayName + StringDecoder.Decode("", 58637), true);
                    return false;
                }
            }

            return true;
        }
        catch (Exception e)
        {
            Globals.LogException(e, StringDecoder.Decode("", 58628) + DisplayName + StringDecoder.Decode("", 58637));
            return false;
        }
    }

    private FeatureNode LookupNode(string a)
    {
        return nodeMap.NodesByName[a];
    }
}
