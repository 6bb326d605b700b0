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
    private readonly bool isEnumeration = false;
    private readonly bool isCommand = false;
    private readonly bool isRegister = false;
    private readonly bool hasStringValue = false;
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

        switch (handle.Capabilities)
        {
            case Capabilities.Polling:
            case Capabilities.PollingAll:
                kind = FeatureKind.g;
                buffer = new NativeBuffer(1024);
                isString = true;
                break;
            case Capabilities.ReadWriteFull:
            case Capabilities.ReadWriteAll:
                kind = FeatureKind.f;
                isInteger = true;
                break;
            case Capabilities.Events:
                kind = FeatureKind.a;
                isBoolean = true;
                break;
            case Capabilities.EventsAll:
                kind = FeatureKind.b;
                isCommand = true;
                break;
            case Capabilities.Streaming:
            case Capabilities.StreamingAll:
                kind = FeatureKind.e;
                isFloat = true;
                break;
            case Capabilities.Chunks:
                kind = FeatureKind.c;
                buffer = new NativeBuffer(1024);
                isRegister = true;
                break;
            case Capabilities.ChunksAll:
                kind = FeatureKind.d;
                buffer = new NativeBuffer(1024);
                hasStringValue = true;
                break;
            case Capabilities.Callbacks:
                kind = FeatureKind.h;
                isEnumeration = true;
                break;
            default:
                kind = FeatureKind.i;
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

        if (isRegister)
        {
            return ReadString(out a, b);
        }

        a = string.Empty;
        return false;
    }

    public bool SetRegisterString(string a)
    {
        Globals.LogCall(StringDecoder.Decode("", 63275), new object[]{DisplayName, a});
        return isRegister && WriteString(a);
    }

    public double GetIncrement()
    {
        Globals.LogCall(StringDecoder.Decode("", 60986), new object[]{DisplayName});

        if (isFloat)
        {
            return GetFloatInfo(Feature.g);
        }

        return double.Epsilon;
    }

    public double GetMaximum()
    {
        Globals.LogCall(StringDecoder.Decode("", 59212), new object[]{DisplayName});

        if (isFloat)
        {
            return GetFloatInfo(Feature.e);
        }

        return double.MaxValue;
    }

    public double GetMinimum()
    {
        Globals.LogCall(StringDecoder.Decode("", 57753), new object[]{DisplayName});

        if (isFloat)
        {
            return GetFloatInfo(Feature.f);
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
            return GetIntegerInfo(Feature.g);
        }

        return 1L;
    }

    public long GetIntegerMaximum()
    {
        Globals.LogCall(StringDecoder.Decode("", 63179), new object[]{DisplayName});

        if (isInteger)
        {
            return GetIntegerInfo(Feature.e);
        }

        return long.MaxValue;
    }

    public long GetIntegerMinimum()
    {
        Globals.LogCall(StringDecoder.Decode("", 60845), new object[]{DisplayName});

        if (isInteger)
        {
            return GetIntegerInfo(Feature.f);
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
        int a = (int)GetIntegerInfo(Feature.b);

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
        return GetStringInfo(Feature.i);
    }

    public string GetTooltip()
    {
        Globals.LogCall(StringDecoder.Decode("", 58380), new object[]{DisplayName});
        return GetStringInfo(Feature.o);
    }

    public string GetStringValue()
    {
        Globals.LogCall(StringDecoder.Decode("", 57973), new object[]{DisplayName});

        if (hasStringValue)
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
        return !string.IsNullOrEmpty(GetStringInfo(Feature.i));
    }

    public int GetLength()
    {
        Globals.LogCall(StringDecoder.Decode("", 58929), new object[]{DisplayName});
        return (int)GetIntegerInfo(Feature.u);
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
            return (FeatureRepresentationInfo)(int)GetIntegerInfo(Feature.k);
        }

        return FeatureRepresentationInfo.Linear;
    }

    public string GetUnit()
    {
        Globals.LogCall(StringDecoder.Decode("", 57788), new object[]{DisplayName});
        return GetStringInfo(Feature.j);
    }

    public string GetCategory()
    {
        Globals.LogCall(StringDecoder.Decode("", 60397), new object[]{DisplayName});
        return GetStringInfo(Feature.h);
    }

    public FeatureVisibilityInfo GetVisibility()
    {
        Globals.LogCall(StringDecoder.Decode("", 63706), new object[]{DisplayName});

        switch ((int)GetIntegerInfo(Feature.d))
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
        return GetStringInfo(Feature.ae);
    }

    internal string GetInternalName()
    {
        Globals.LogCall(StringDecoder.Decode("", 62756), new object[]{DisplayName});
        return GetStringInfo(Feature.r);
    }

    private bool QueryIsSelector()
    {
        if (!isRegister)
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

        return (GetIntegerInfo(Feature.ab) != 0L);
    }

    private string ReadDisplayName()
    {
        string allbit = GetStringInfo(Feature.a);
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
        return GetNodes(ListSelector.i);
    }

    public FeatureNode[] GetCachedChildren()
    {
        if (cachedChildren == null)
        {
            Globals.LogCall(StringDecoder.Decode("", 57801), new object[]{DisplayName});
            cachedChildren = GetNodes(ListSelector.b);
        }

        return cachedChildren;
    }

    public FeatureNode[] GetEnumEntries()
    {
        Globals.LogCall(StringDecoder.Decode("", 61997), new object[]{DisplayName});

        if (isEnumeration)
        {
            return GetNodes(ListSelector.a);
        }
        
        return Array.Empty<FeatureNode>();
    }

    public FeatureNode[] GetListedChildren()
    {
        Globals.LogCall(StringDecoder.Decode("", 59261), new object[]{DisplayName});
        return GetNodes(ListSelector.l);
    }

    public FeatureNode[] GetSelectorChildren()
    {
        Globals.LogCall(StringDecoder.Decode("", 62348), new object[]{DisplayName});

        if (isSelector)
        {
            return GetNodes(ListSelector.e);
        }
        
        return Array.Empty<FeatureNode>();
    }

    public FeatureNode[] GetDependents()
    {
        Globals.LogCall(StringDecoder.Decode("", 63647), new object[]{DisplayName});
        return GetNodes(ListSelector.d);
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

        if (GenApiNative.x == null)
        {
            return;
        }

        try
        {
            GenApiStatus a = GenApiNative.x(handle);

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

            c = GenApiNative.u(handle, a, IntPtr.Zero, ref b);

            if (c != GenApiStatus.Success)
            {
                Globals.LogError(c, StringDecoder.Decode("", 59512), StringDecoder.Decode("", 63657) + DisplayName + StringDecoder.Decode("", 62213) + EnumTextExtensions.ToMarkText(a) + StringDecoder.Decode("", 62566), true);
                return Array.Empty<string>();
            }

            using (NativeBuffer d = new NativeBuffer(b))
            {
                c = GenApiNative.u(handle, a, d.c, ref b);

                if (c != GenApiStatus.Success)
                {
                    Globals.LogError(c, StringDecoder.Decode("", 59512), StringDecoder.Decode("", 63657) + DisplayName + StringDecoder.Decode("", 62213) + EnumTextExtensions.ToMarkText(a) + StringDecoder.Decode("", 62566), true);
                    return Array.Empty<string>();
                }

                string e = Marshal.PtrToStringAnsi(d.c, (int)b);
                return e.Split(k.gs, StringSplitOptions.RemoveEmptyEntries);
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
            GenApiStatus b = GenApiNative.w(handle, a);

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

            var c = GenApiNative.v(handle, SingleValue.Default, a, IntPtr.Zero, ref b);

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

            var d = GenApiNative.t(handle, a, ref g, (IntPtr)(&b), ref c);
            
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

            var d = GenApiNative.t(handle, a, ref g, (IntPtr)(&b), ref c);
            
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

            d = GenApiNative.t(handle, a, ref c, IntPtr.Zero, ref b);

            if (d != GenApiStatus.Success)
            {
                Globals.LogError(d, StringDecoder.Decode("", 57696), StringDecoder.Decode("", 58879) + DisplayName + StringDecoder.Decode("", 62041) + EnumTextExtensions.ToFeatureText(a) + StringDecoder.Decode("", 61032), true);
                return string.Empty;
            }

            using (NativeBuffer e = new NativeBuffer(b))
            {
                d = GenApiNative.t(handle, a, ref c, e.c, ref b);

                if (d != GenApiStatus.Success)
                {
                    Globals.LogError(d, StringDecoder.Decode("", 57696), StringDecoder.Decode("", 58879) + DisplayName + StringDecoder.Decode("", 62041) + EnumTextExtensions.ToFeatureText(a) + StringDecoder.Decode("", 61032), true);
                    return string.Empty;
                }

                string f = Marshal.PtrToStringAnsi(e.c, (int)b);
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

            GenApiStatus g = GenApiNative.r(handle, e, ref d, (IntPtr)(&f), ref c);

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

            GenApiStatus g = GenApiNative.r(handle, e, ref d, (IntPtr)(&f), ref c);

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
            nuint e = buffer.d;
            GenApiStatus f = GenApiNative.r(handle, d, ref c, buffer.c, ref e);

            if (f != GenApiStatus.Success)
            {
                Globals.LogError(f, StringDecoder.Decode("", 63465), StringDecoder.Decode("", 59740) + DisplayName + StringDecoder.Decode("", 61707), true);
                return false;
            }

            if ((uint)e >= (uint)buffer.d)
            {
                e = UIntPtr.Zero;
                f = GenApiNative.r(handle, d, ref c, IntPtr.Zero, ref e);

                if (f != GenApiStatus.Success)
                {
                    Globals.LogError(f, StringDecoder.Decode("", 63465), StringDecoder.Decode("", 59740) + DisplayName + StringDecoder.Decode("", 61707), true);
                    return false;
                }

                using (NativeBuffer g = new NativeBuffer(e))
                {
                    d = OptionFlags.None;
                    f = GenApiNative.r(handle, d, ref c, g.c, ref e);

                    if (f != GenApiStatus.Success)
                    {
                        Globals.LogError(f, StringDecoder.Decode("", 63465), StringDecoder.Decode("", 59740) + DisplayName + StringDecoder.Decode("", 61707), true);
                        return false;
                    }

                    a = nodeMap.Api.ReadString(g.c, (int)e, true);
                }
            }
            else
            {
                a = nodeMap.Api.ReadString(buffer.c, (int)e, true);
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

            var c = GenApiNative.s(handle, OptionFlags.Readable, ParameterKind.Output, (IntPtr)(&a), b);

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

            var c = GenApiNative.s(handle, OptionFlags.Readable, ParameterKind.Input, (IntPtr)(&a), b);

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
                var d = GenApiNative.s(handle, OptionFlags.Readable, ParameterKind.None, (IntPtr)(c), (nuint)b.Length);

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
