/*
 * Loads a native GenTL producer library from a file path, resolves its C entry points into public
 * delegate fields, and unloads it again. Open loads the library, stores the handle, then calls
 * LoadFunctions to fill the delegates from that handle. Close and both Dispose paths free the
 * handle and reset it to zero, which is what IsOpen reports. The ReadAnsiString and ReadString
 * helpers turn native character buffers returned by those functions into managed strings according
 * to StringEncoding. Callers must call Open successfully before using any delegate.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using EvvoVik;
using EvvoVik.GenTL;

/// <summary>
/// Owns one native library handle at a time; the finalizer and Dispose both route to Close, so the
/// library is freed even if Dispose is never called.
/// </summary>
internal class GenTlProducer : IDisposable
{
	/// <summary>
	/// Selects how ReadString decodes native buffers; the constructor sets it to Ascii, and it can
	/// be changed at any time, affecting later reads only.
	/// </summary>
	internal CharEncoding StringEncoding
	{
		get
		{
			return this.stringEncoding;
		}
		set
		{
			this.stringEncoding = value;
		}
	}

	/// <summary>
	/// True from a successful LoadLibrary until Close runs; it stays true even when LoadFunctions
	/// reported missing entry points.
	/// </summary>
	public bool IsOpen
	{
		get
		{
			return this.libraryHandle != IntPtr.Zero;
		}
	}
	
	/// <summary>
	/// Only records the path; nothing is loaded until Open is called.
	/// </summary>
	public GenTlProducer(string libraryPath)
	{
		this.libraryPath = libraryPath;
		this.libraryHandle = IntPtr.Zero;
		this.StringEncoding = CharEncoding.Ascii;
	}

	/// <summary>
	/// Finalizer path: passes false, but Dispose(bool) ignores the flag and closes the library
	/// either way.
	/// </summary>
	~GenTlProducer()
	{
		this.Dispose(false);
	}

	/// <summary>
	/// Suppresses finalization after closing, so the handle is not freed a second time from the
	/// finalizer thread.
	/// </summary>
	public void Dispose()
	{
		this.Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Returns true both when the library was freed and when nothing was loaded, so calling it
	/// repeatedly is harmless.
	/// </summary>
	public bool Close()
	{
		bool result;
		try
		{
			// A zero handle means nothing is loaded, so FreeLibrary is skipped.
			if (this.libraryHandle != IntPtr.Zero)
			{
				Globals.LogFormat("Invoking GCCloseLib (TlHandle = 0x{0:X})", new object[]
				{
					this.libraryHandle
				});
				NativeLoader.FreeLibrary(this.libraryHandle);
				// Reset so IsOpen turns false; the delegate fields are not cleared and still refer
				// to the unloaded library's functions.
				this.libraryHandle = IntPtr.Zero;
			}
			result = true;
		}
		catch (Exception e)
		{
			// On an exception the handle is still zeroed, so IsOpen reports closed even though
			// freeing may not have completed.
			Globals.LogException(e, "StaticC2FunctionPointers.ReleaseModule()");
			this.libraryHandle = IntPtr.Zero;
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Returns true only if the library loads and every required entry point resolves; it does not
	/// check IsOpen first, so calling it again overwrites the handle without freeing the old one.
	/// </summary>
	public bool Open()
	{
		bool result;
		try
		{
			Globals.LogFormat("Invoking LoadModule with file: {0}", new object[]
			{
				this.libraryPath
			});
			// A zero return is the load failure signal; in that case no handle is stored and false
			// is returned before LoadFunctions runs.
			IntPtr intPtr = NativeLoader.LoadLibrary(this.libraryPath);
			if (IntPtr.Zero == intPtr)
			{
				// Read straight after the failed call so the logged code belongs to that failure.
				int num = NativeLoader.GetLastError();
				Globals.LogMessage(string.Format("LoadLibrary for GenTLProducer failed. Win32 error code is: {0}", num));
				return false;
			}
			// Stored before LoadFunctions because every lookup there reads this field.
			this.libraryHandle = intPtr;
			Globals.LogMessage("GenTLProducer module loaded successfully (TlHandle = 0x" + intPtr.ToString());
			// When required functions are missing, this returns false but leaves the library
			// loaded and the handle set; the caller must call Close.
			result = this.LoadFunctions();
		}
		catch (Exception e)
		{
			Globals.LogException(e, "LoadModule failed.");
			// Only the exception path unloads the library here, releasing any handle stored before
			// the exception.
			this.Close();
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Reads a null-terminated native string through Marshal.PtrToStringAnsi in both encoding
	/// modes.
	/// </summary>
	public string ReadAnsiString(IntPtr pointer)
	{
		string result;
		if (this.StringEncoding == CharEncoding.Utf8)
		{
			result = Marshal.PtrToStringAnsi(pointer);
		}
		else
		{
			result = Marshal.PtrToStringAnsi(pointer);
		}
		return result;
	}

	/// <summary>
	/// Reads exactly length bytes from pointer, which must be readable for that many bytes;
	/// embedded and trailing nulls are kept unless trimNulls is set.
	/// </summary>
	public string ReadString(IntPtr pointer, int length, bool trimNulls = false)
	{
		string @string;
		// In UTF-8 mode the bytes are copied into a managed array first so multi-byte sequences
		// decode correctly, e.g. the two bytes C3 A9 become one character.
		if (this.StringEncoding == CharEncoding.Utf8)
		{
			byte[] array = new byte[length];
			Marshal.Copy(pointer, array, 0, length);
			@string = Encoding.UTF8.GetString(array);
		}
		else
		{
			// In ASCII mode the platform ANSI decoder reads the same length, so both branches
			// honour the caller's count rather than stopping at a null.
			@string = Marshal.PtrToStringAnsi(pointer, length);
		}
		// Useful when length is a fixed buffer size: an 8-byte buffer holding "Cam1" followed by
		// four nulls becomes "Cam1" instead of an 8-character string.
		if (trimNulls)
		{
			// A one-element char array holds the null character, so only trailing null characters
			// are removed and other whitespace is kept.
			@string = @string.TrimEnd(new char[1]);
		}
		return @string;
	}

	/// <summary>
	/// The disposing flag is not used; both the finalizer and Dispose close the library only when a
	/// handle is still held.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (this.libraryHandle != IntPtr.Zero)
		{
			this.Close();
		}
	}

	/// <summary>
	/// Looks up each delegate from libraryHandle and keeps going after a miss, so every unavailable
	/// function is logged in one pass rather than stopping at the first.
	/// </summary>
	private bool LoadFunctions()
	{
		// Starts true and is only ever set to false, so one missing required function makes the
		// whole result false.
		bool result = true;
		// Each lookup is identified by the delegate type argument; a null result is taken as the
		// function not being exported.
		this.InitLib = NativeLoader.GetFunction<PGCInitLib>(this.libraryHandle, false);
		if (this.InitLib == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function GCInitLib");
			result = false;
		}
		this.CloseLib = NativeLoader.GetFunction<PGCCloseLib>(this.libraryHandle, false);
		if (this.CloseLib == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function GCCloseLib");
			result = false;
		}
		this.GetInfo = NativeLoader.GetFunction<PGCGetInfo>(this.libraryHandle, false);
		if (this.GetInfo == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function GCGetInfo");
			result = false;
		}
		this.GetPortInfo = NativeLoader.GetFunction<PGCGetPortInfo>(this.libraryHandle, false);
		if (this.GetPortInfo == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function GCGetPortInfo");
			result = false;
		}
		this.GetPortUrl = NativeLoader.GetFunction<PGCGetPortURL>(this.libraryHandle, false);
		if (this.GetPortUrl == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function GCGetPortURL");
			result = false;
		}
		// This lookup and GetNumPortUrls leave result unchanged, so these two delegates can be
		// null even after Open returned true; check them before calling.
		this.GetPortUrlInfo = NativeLoader.GetFunction<PGCGetPortURLInfo>(this.libraryHandle, false);
		if (this.GetPortUrlInfo == null)
		{
			Globals.LogMessage("Cannot access the optional GenTL C API function GCGetPortURL_Info");
		}
		this.GetNumPortUrls = NativeLoader.GetFunction<PGCGetNumPortURLs>(this.libraryHandle, false);
		if (this.GetNumPortUrls == null)
		{
			Globals.LogMessage("Cannot access the optional GenTL API function GCGetNumPortURLs");
		}
		this.ReadPort = NativeLoader.GetFunction<PGCReadPort>(this.libraryHandle, false);
		if (this.ReadPort == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function GCReadPort");
			result = false;
		}
		this.WritePort = NativeLoader.GetFunction<PGCWritePort>(this.libraryHandle, false);
		if (this.WritePort == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function GCWritePort");
			result = false;
		}
		this.TlOpen = NativeLoader.GetFunction<PTLOpen>(this.libraryHandle, false);
		if (this.TlOpen == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function TLOpen");
			result = false;
		}
		this.TlClose = NativeLoader.GetFunction<PTLClose>(this.libraryHandle, false);
		if (this.TlClose == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function TLClose");
			result = false;
		}
		this.TlUpdateInterfaceList = NativeLoader.GetFunction<PTLUpdateInterfaceList>(this.libraryHandle, false);
		if (this.TlUpdateInterfaceList == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function TLUpdateInterfaceList");
			result = false;
		}
		this.TlGetNumInterfaces = NativeLoader.GetFunction<PTLGetNumInterfaces>(this.libraryHandle, false);
		if (this.TlGetNumInterfaces == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function TLGetNumInterfaces");
			result = false;
		}
		this.TlGetInterfaceId = NativeLoader.GetFunction<PTLGetInterfaceID>(this.libraryHandle, false);
		if (this.TlGetInterfaceId == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function TLGetInterfaceID");
			result = false;
		}
		this.TlOpenInterface = NativeLoader.GetFunction<PTLOpenInterface>(this.libraryHandle, false);
		if (this.TlOpenInterface == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function TLOpenInterface");
			result = false;
		}
		this.TlGetInterfaceInfo = NativeLoader.GetFunction<PTLGetInterfaceInfo>(this.libraryHandle, false);
		if (this.TlGetInterfaceInfo == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function TLGetInterfaceInfo");
			result = false;
		}
		this.InterfaceClose = NativeLoader.GetFunction<PIFClose>(this.libraryHandle, false);
		if (this.InterfaceClose == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function IFGetNumDevices");
			result = false;
		}
		this.InterfaceUpdateDeviceList = NativeLoader.GetFunction<PIFUpdateDeviceList>(this.libraryHandle, false);
		if (this.InterfaceUpdateDeviceList == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function IFUpdateDeviceList");
			result = false;
		}
		this.InterfaceGetNumDevices = NativeLoader.GetFunction<PIFGetNumDevices>(this.libraryHandle, false);
		if (this.InterfaceGetNumDevices == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function IFGetNumDevices");
			result = false;
		}
		this.InterfaceGetDeviceId = NativeLoader.GetFunction<PIFGetDeviceID>(this.libraryHandle, false);
		if (this.InterfaceGetDeviceId == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function IFGetDeviceID");
			result = false;
		}
		this.InterfaceGetDeviceInfo = NativeLoader.GetFunction<PIFGetDeviceInfo>(this.libraryHandle, false);
		if (this.InterfaceGetDeviceInfo == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function IFGetDeviceInfo");
			result = false;
		}
		this.InterfaceOpenDevice = NativeLoader.GetFunction<PIFOpenDevice>(this.libraryHandle, false);
		if (this.InterfaceOpenDevice == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function IFOpenDevice");
			result = false;
		}
		this.DeviceGetPort = NativeLoader.GetFunction<PDevGetPort>(this.libraryHandle, false);
		if (this.DeviceGetPort == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function DevGetPort");
			result = false;
		}
		this.DeviceClose = NativeLoader.GetFunction<PDevClose>(this.libraryHandle, false);
		if (this.DeviceClose == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function DevClose");
			result = false;
		}
		this.DeviceGetNumDataStreams = NativeLoader.GetFunction<PDevGetNumDataStreams>(this.libraryHandle, false);
		if (this.DeviceGetNumDataStreams == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function DevGetNumDataStreams");
			result = false;
		}
		this.DeviceGetDataStreamId = NativeLoader.GetFunction<PDevGetDataStreamID>(this.libraryHandle, false);
		if (this.DeviceGetDataStreamId == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function DevGetDataStreamID");
			result = false;
		}
		this.DeviceOpenDataStream = NativeLoader.GetFunction<PDevOpenDataStream>(this.libraryHandle, false);
		if (this.DeviceOpenDataStream == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function DevOpenDataStream");
			result = false;
		}
		this.StreamClose = NativeLoader.GetFunction<PDSClose>(this.libraryHandle, false);
		if (this.StreamClose == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function DSClose");
			result = false;
		}
		this.StreamGetInfo = NativeLoader.GetFunction<PDSGetInfo>(this.libraryHandle, false);
		if (this.StreamGetInfo == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function DSGetInfo");
			result = false;
		}
		this.StreamAllocAndAnnounceBuffer = NativeLoader.GetFunction<PDSAllocAndAnnounceBuffer>(this.libraryHandle, false);
		if (this.StreamAllocAndAnnounceBuffer == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function DSAllocAndAnnounceBuffer");
			result = false;
		}
		this.StreamFlushQueue = NativeLoader.GetFunction<PDSFlushQueue>(this.libraryHandle, false);
		if (this.StreamFlushQueue == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function DSFlushQueue");
			result = false;
		}
		this.StreamRevokeBuffer = NativeLoader.GetFunction<PDSRevokeBuffer>(this.libraryHandle, false);
		if (this.StreamRevokeBuffer == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function DSRevokeBuffer");
			result = false;
		}
		this.StreamStartAcquisition = NativeLoader.GetFunction<PDSStartAcquisition>(this.libraryHandle, false);
		if (this.StreamStartAcquisition == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function DSStartAcquisition");
			result = false;
		}
		this.StreamStopAcquisition = NativeLoader.GetFunction<PDSStopAcquisition>(this.libraryHandle, false);
		if (this.StreamStopAcquisition == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function DSStopAcquisition");
			result = false;
		}
		this.StreamGetBufferInfo = NativeLoader.GetFunction<PDSGetBufferInfo>(this.libraryHandle, false);
		if (this.StreamGetBufferInfo == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function DSGetBufferInfo");
			result = false;
		}
		this.StreamQueueBuffer = NativeLoader.GetFunction<PDSQueueBuffer>(this.libraryHandle, false);
		if (this.StreamQueueBuffer == null)
		{
			Globals.LogMessage("Cannot access the GenTL C API function DSQueueBuffer");
			result = false;
		}
		// This lookup and the two buffer-part lookups after it also leave result unchanged, so
		// StreamGetBufferChunkData, StreamGetNumBufferParts and StreamGetBufferPartInfo may be
		// null.
		this.StreamGetBufferChunkData = NativeLoader.GetFunction<PDSGetBufferChunkData>(this.libraryHandle, false);
		if (this.StreamGetBufferChunkData == null)
		{
			Globals.LogMessage("Cannot access the optional GenTL API function DSGetBufferChunkData");
		}
		this.StreamGetNumBufferParts = NativeLoader.GetFunction<EvvoVik.GenTL.PDSGetNumBufferParts>(this.libraryHandle, false);
		if (this.StreamGetNumBufferParts == null)
		{
			Globals.LogMessage("Cannot access the optional GenTL API function DSGetBufferChunkData");
		}
		this.StreamGetBufferPartInfo = NativeLoader.GetFunction<EvvoVik.GenTL.PDSGetBufferPartInfo>(this.libraryHandle, false);
		if (this.StreamGetBufferPartInfo == null)
		{
			Globals.LogMessage("Cannot access the optional GenTL API function DSGetBufferChunkData");
		}
		// Although the messages call them optional, a miss on this and each following event
		// function sets result to false, so Open fails without them.
		this.RegisterEvent = NativeLoader.GetFunction<PGCRegisterEvent>(this.libraryHandle, false);
		if (this.RegisterEvent == null)
		{
			Globals.LogMessage("Cannot access the optional GenTL C API function GCRegisterEvent");
			result = false;
		}
		this.UnregisterEvent = NativeLoader.GetFunction<PGCUnregisterEvent>(this.libraryHandle, false);
		if (this.UnregisterEvent == null)
		{
			Globals.LogMessage("Cannot access the optional GenTL C API function GCUnregisterEvent");
			result = false;
		}
		this.EventGetData = NativeLoader.GetFunction<PEventGetData>(this.libraryHandle, false);
		if (this.EventGetData == null)
		{
			Globals.LogMessage("Cannot access the optional GenTL C API function EventGetData");
			result = false;
		}
		this.EventGetDataInfo = NativeLoader.GetFunction<PEventGetDataInfo>(this.libraryHandle, false);
		if (this.EventGetDataInfo == null)
		{
			Globals.LogMessage("Cannot access the optional GenTL C API function EventGetDataInfo");
			result = false;
		}
		this.EventGetInfo = NativeLoader.GetFunction<PEventGetInfo>(this.libraryHandle, false);
		if (this.EventGetInfo == null)
		{
			Globals.LogMessage("Cannot access the optional GenTL C API function EventGetInfo");
			result = false;
		}
		this.EventKill = NativeLoader.GetFunction<PEventKill>(this.libraryHandle, false);
		if (this.EventKill == null)
		{
			Globals.LogMessage("Cannot access the optional GenTL C API function EventKill");
			result = false;
		}
		this.EventFlush = NativeLoader.GetFunction<PEventFlush>(this.libraryHandle, false);
		if (this.EventFlush == null)
		{
			Globals.LogMessage("Cannot access the optional GenTL C API function EventFlush");
			result = false;
		}
		// The delegates resolved before a failure stay assigned, so a false result can leave a mix
		// of usable and null fields.
		return result;
	}
	
	/// <summary>
	/// Public delegates bound to the loaded library; they are null before LoadFunctions and are
	/// never reset, so invoke them only while IsOpen is true.
	/// </summary>
	public PGCGetInfo GetInfo;
	public PGCInitLib InitLib;
	public PGCCloseLib CloseLib;
	public PGCReadPort ReadPort;
	public PGCWritePort WritePort;
	public PGCGetPortURL GetPortUrl;
	public PGCGetPortInfo GetPortInfo;
	public PGCRegisterEvent RegisterEvent;
	public PGCUnregisterEvent UnregisterEvent;
	public PEventGetData EventGetData;
	public PEventGetDataInfo EventGetDataInfo;
	public PEventGetInfo EventGetInfo;
	public PEventFlush EventFlush;
	public PEventKill EventKill;
	public PTLOpen TlOpen;
	public PTLClose TlClose;
	public PTLGetNumInterfaces TlGetNumInterfaces;
	public PTLGetInterfaceID TlGetInterfaceId;
	public PTLGetInterfaceInfo TlGetInterfaceInfo;
	public PTLOpenInterface TlOpenInterface;
	public PTLUpdateInterfaceList TlUpdateInterfaceList;
	public PIFClose InterfaceClose;
	public PIFGetNumDevices InterfaceGetNumDevices;
	public PIFGetDeviceID InterfaceGetDeviceId;
	public PIFGetDeviceInfo InterfaceGetDeviceInfo;
	public PIFOpenDevice InterfaceOpenDevice;
	public PIFUpdateDeviceList InterfaceUpdateDeviceList;
	public PDevGetPort DeviceGetPort;
	public PDevGetNumDataStreams DeviceGetNumDataStreams;
	public PDevGetDataStreamID DeviceGetDataStreamId;
	public PDevOpenDataStream DeviceOpenDataStream;
	public PDevClose DeviceClose;
	public PDSAllocAndAnnounceBuffer StreamAllocAndAnnounceBuffer;
	public PDSFlushQueue StreamFlushQueue;
	public PDSGetInfo StreamGetInfo;
	public PDSStartAcquisition StreamStartAcquisition;
	public PDSStopAcquisition StreamStopAcquisition;
	public PDSClose StreamClose;
	public PDSRevokeBuffer StreamRevokeBuffer;
	public PDSQueueBuffer StreamQueueBuffer;
	public PDSGetBufferInfo StreamGetBufferInfo;
	public PGCGetNumPortURLs GetNumPortUrls;
	public PGCGetPortURLInfo GetPortUrlInfo;
	public PDSGetBufferChunkData StreamGetBufferChunkData;
	public PDSGetNumBufferParts StreamGetNumBufferParts;
	public PDSGetBufferPartInfo StreamGetBufferPartInfo;
	/// <summary>
	/// Zero means no library is loaded; every path that frees the library or fails loading sets it
	/// back to zero.
	/// </summary>
	private IntPtr libraryHandle;
	/// <summary>
	/// Fixed at construction, so Open always reloads the same file.
	/// </summary>
	private readonly string libraryPath;
	/// <summary>
	/// Backing field for StringEncoding; it is read by ReadString and ReadAnsiString on each call.
	/// </summary>
	private CharEncoding stringEncoding;
}
