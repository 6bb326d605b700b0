/*
 * Connects a GenApi port to a GenTL producer's port functions. The constructor copies the
 * producer's read and write delegates and wraps three private methods as GenApi callbacks, which
 * the properties expose. GenApi reads and writes reach ReadAdapter and WriteAdapter, which forward
 * to ReadBlock and WriteBlock on the stored handle and log failures. The access-mode callback
 * reports whether the producer is open.
 */
using System;

using EvvoVik;
using EvvoVik.GenApi;
using EvvoVik.GenTL;
using EvvoVik.Properties;

sealed class GenApiPortAdapter
{
    #region Private Fields

    private readonly IntPtr m_PortHandle;
    private readonly GenTlProducer m_Producer;
    private readonly PGCReadPort m_ReadPort;
    private readonly PGCWritePort m_WritePort;
    private readonly PGenApiTLPortGetAccessMode m_PortGetAccessMode;
    private readonly PGenApiTLPortRead m_PortRead;
    private readonly PGenApiTLPortWrite m_PortWriteAdapter;

    #endregion Private Fields

    #region Constructors

    public GenApiPortAdapter(IntPtr portHandle, GenTlProducer producer)
    {
        m_PortHandle = portHandle;
        m_Producer = producer;

        // The producer's delegates are read once here, so later changes to ReadPort or WritePort
        // on the producer are not seen by this adapter.
        m_ReadPort = m_Producer.ReadPort;
        m_WritePort = m_Producer.WritePort;

        // Keeping the delegates in fields makes each property return the same instance every time.
        m_PortRead = ReadAdapter;
        m_PortWriteAdapter = WriteAdapter;
        m_PortGetAccessMode = GetAccessMode;
    }

    #endregion Constructors

    #region Public Properties

    public PGenApiTLPortGetAccessMode AccessModeGetter {
        get { return m_PortGetAccessMode; }
    }

    public PGenApiTLPortRead Reader {
        get { return m_PortRead; }
    }

    public PGenApiTLPortWrite Writer {
        get { return m_PortWriteAdapter; }
    }

    #endregion Public Properties

    #region Private Functions

    //
    // Workaround as temporary solution for the GenApi with UInt64
    //
    public ErrorCode ReadBlock(IntPtr pBuffer, long address, long size)
    {
        ErrorCode result;
        try {
            // The size passed by reference is not read back after the call, so callers get only
            // the status.
            UIntPtr uIntPtrSize = (UIntPtr)size;
            Globals.LogFormat(Resources.GenTLPortAdapterCallingPGCReadPortWithHandle0Address1, m_PortHandle, address);
            // The unchecked cast wraps negative addresses; for example, -1 becomes
            // 0xFFFFFFFFFFFFFFFF.
            result = m_ReadPort(m_PortHandle, (UInt64)address, pBuffer, ref uIntPtrSize);
        } catch (Exception exception) {
            Globals.LogException(exception, Resources.GenTLPortAdapterUnhandledExceptionCallingPGCReadPort);
            // Exceptions stop here and are reported as ErrorCode.Error instead of propagating to
            // GenApi.
            return ErrorCode.Error;
        }

        // A failing status is logged by name but still returned unchanged.
        if (result != ErrorCode.None) {
            Globals.LogMessage(string.Format(Resources.GenTLPortAdapterReadPortFailedAtAddress0Status1, address, Globals.GetGcErrorName((int)result)));
        }

        return result;
    }

    //
    // Workaround as temporary solution for the GenApi with UInt64
    //
    public ErrorCode WriteBlock(IntPtr pBuffer, long address, long size)
    {
        ErrorCode result;
        try {
            UIntPtr uIntPtrSize = (UIntPtr)size;
            Globals.LogFormat(Resources.GenTLPortAdapterCallingPGCWritePortWithHandle0Address1, m_PortHandle, address);
            // Same conversions as the read path: the address is cast to UInt64, and the updated
            // size is discarded.
            result = m_WritePort(m_PortHandle, (UInt64)address, pBuffer, ref uIntPtrSize);
        } catch (Exception exception) {
            Globals.LogException(exception, Resources.GenTLPortAdapterUnhandledExceptionCallingPGCWritePort);
            return ErrorCode.Error;
        }

        if (result != ErrorCode.None) {
            Globals.LogMessage(string.Format(Resources.GenTLPortAdapterWritePortFailedAtAddress0Status1, address, Globals.GetGcErrorName((int)result)));
        }

        return result;
    }

    private GenApiStatus ReadAdapter(PortHandle port, long address, IntPtr pBuffer, long size)
    {
        // The port argument is ignored in favour of the handle given at construction, and the
        // ErrorCode is cast numerically to GenApiStatus.
        return (GenApiStatus)ReadBlock(pBuffer, address, size);
    }

    private GenApiStatus WriteAdapter(PortHandle port, long address, IntPtr pBuffer, long size)
    {
        return (GenApiStatus)WriteBlock(pBuffer, address, size);
    }

    private GenApiStatus GetAccessMode(PortHandle port, ref PortAccess accessMode)
    {
        // A closed producer gives PortAccess.None, yet the call still reports Success.
        if (m_Producer.IsOpen) {
            accessMode = PortAccess.ReadWrite;
        } else {
            accessMode = PortAccess.None;
        }

        return GenApiStatus.Success;
    }

    #endregion Private Functions
}
