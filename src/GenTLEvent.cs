using System;
using System.Linq;
using System.Text;

/// <summary>
/// A GenTL event registered on a system, interface, device, data stream or buffer: it reads the
/// event's data and hands it to the callback.
/// </summary>
class GenTLEvent
{
	/// <summary>
	/// Only the Source field that matches the constructor used is set; the other four stay null.
	/// </summary>
	internal EvvoVik.Buffer SourceBuffer;
	internal EvvoVik.DataStream SourceStream;
	internal EvvoVik.Device SourceDevice;
	internal EvvoVik.Interface SourceInterface;
	internal EvvoVik.System SourceSystem;
	internal readonly EventType Mode;
	internal readonly GenTlProducer Api;
	internal System.Action<object, object> Callback;
	private readonly IntPtr Parent;
	private ObjectPair mData;
	private IntPtr Handle;
	private ulong mTimestampData;
	private ulong mDataId;

	/// <summary>
	/// Konstruktor, der die Werte initialisiert
	/// </summary>
	/// <param name="emptype">Art des Ereignisses</param>
	/// <param name="node">der Knotenpunkt im Gen-TL-Baum</param>
	/// <param name="callback">Funktion, die aufgerufen wird, wenn das Event eintritt</param>
	internal GenTLEvent(int emptype, EvvoVik.Buffer node, System.Action<object, object> callback)
	{
		// Each constructor sets only its own Source field, and takes Api and Parent from that
		// node. Handle stays IntPtr.Zero until Open succeeds.
		Mode = (EventType)emptype;
		SourceBuffer = node;
		Api = node.Functions;
		Parent = node.Handle;
		Handle = IntPtr.Zero;
		Callback = callback;
	}

	/// <summary>
	/// Konstruktor, der die Werte initialisiert
	/// </summary>
	/// <param name="emptype">Art des Ereignisses</param>
	/// <param name="node">der Knotenpunkt im Gen-TL-Baum</param>
	/// <param name="callback">Funktion, die aufgerufen wird, wenn das Event eintritt</param>
	internal GenTLEvent(int emptype, EvvoVik.Device node, System.Action<object, object> callback)
	{
		Mode = (EventType)emptype;
		SourceDevice = node;
		Api = node.Functions;
		Parent = node.Handle;
		Handle = IntPtr.Zero;
		Callback = callback;
	}

	/// <summary>
	/// Konstruktor, der die Werte initialisiert
	/// </summary>
	/// <param name="emptype">Art des Ereignisses</param>
	/// <param name="node">der Knotenpunkt im Gen-TL-Baum</param>
	/// <param name="callback">Funktion, die aufgerufen wird, wenn das Event eintritt</param>
	internal GenTLEvent(int emptype, EvvoVik.DataStream node, System.Action<object, object> callback)
	{
		Mode = (EventType)emptype;
		SourceStream = node;
		Api = node.Api;
		Parent = node.NativeHandle;
		Handle = IntPtr.Zero;
		Callback = callback;
	}

	/// <summary>
	/// Konstruktor, der die Werte initialisiert
	/// </summary>
	/// <param name="emptype">Art des Ereignisses</param>
	/// <param name="node">der Knotenpunkt im Gen-TL-Baum</param>
	/// <param name="callback">Funktion, die aufgerufen wird, wenn das Event eintritt</param>
	internal GenTLEvent(int emptype, EvvoVik.Interface node, System.Action<object, object> callback)
	{
		Mode = (EventType)emptype;
		SourceInterface = node;
		Api = node.api;
		Parent = node.handle;
		Handle = IntPtr.Zero;
		Callback = callback;
	}

	/// <summary>
	/// Konstruktor, der die Werte initialisiert
	/// </summary>
	/// <param name="emptype">Art des Ereignisses</param>
	/// <param name="node">der Knotenpunkt im Gen-TL-Baum</param>
	/// <param name="callback">Funktion, die aufgerufen wird, wenn das Event eintritt</param>
	internal GenTLEvent(int emptype, EvvoVik.System node, System.Action<object, object> callback)
	{
		Mode = (EventType)emptype;
		SourceSystem = node;
		Api = node.library;
		Parent = node.handle;
		Handle = IntPtr.Zero;
		Callback = callback;
	}

	/// <summary>
	/// gib die Enumeration als Ganzzahl wieder
	/// </summary>
	public int ModeValue
	{ 
	  get { return (int)Mode; }
	}

	/// <summary>
	/// prüft, ob Informationen über das Event anstehen
	/// </summary>
	internal bool IsAvailable
	{
		get { return HasQueuedEvents(); }
	}

	/// <summary>
	/// bestätigt das Ereignis und leert dessen Warteschlange
	/// </summary>
	internal void Close()
	{
		// Close only flushes the event's queue. Unregistering is done by Stop and ending the wait
		// by Free.
		EventFlush();
	}

	/// <summary>
	/// Daten des Ereignisses lesen
	/// </summary>
	/// <returns>true, wenn Daten gelesen wurden</returns>
	internal bool TryReadPair()
	{
		// mData is overwritten on every call, so a failed read leaves null and Dispatch then sends
		// nothing rather than the previous event's data.
		mData = ReadInformation(0);
		return mData != null;
	}

	/// <summary>
	/// ein Event beenden
	/// </summary>
	internal void Free()
	{
		KillEvent();
	}

	/// <summary>
	/// ein Event auslösen
	/// </summary>
	internal void Dispatch()
	{
		if (Callback != null)
		{
			if (mData != null)
			{
				// The callback always receives the value (read with NodeDeregisterCallback.None)
				// first and the info (read with NodeDeregisterCallback.Enabled) second.
				Callback(mData.First, mData.Second);
			}
		}
	}

	/// <summary>
	/// wird ein Event erzeugt
	/// </summary>
	/// <returns>true, wenn erfolgreich</returns>
	internal bool Open()
	{
		try
		{	// erzeuge ein passendes Ereignis für den Knoten
			IntPtr eventHandle = IntPtr.Zero;

			Globals.LogFormat("DevTL: Ereignis erzeugen für Node {0}, {1}", Parent, EnumTextExtensions.ToEventTypeText(Mode));
			// RegisterEvent writes the new handle into eventHandle. Handle is assigned only after
			// a zero status, so on any failure it keeps its previous value.
			ErrorCode status = Api.RegisterEvent(Parent, Mode, ref eventHandle);
			if (status != 0)
			{
				if (ErrorCode.NotImplemented == status)
					Globals.LogMessage(string.Format("keine Unterstützung für Ereignis in GenTL Producer vorhanden für 0x{0:X}", EnumTextExtensions.ToEventTypeText(Mode)));
				else
					Globals.LogError(status, "Fehler bei Anmeldung für Ereignis", "DevTL: Speicherplatz für Ereignis anlegen für " + EnumTextExtensions.ToEventTypeText(Mode));
				return false;
			}
			else
				Globals.LogMessage(string.Format("Anmeldung für Ereignis erfolgreich, Handle {0}", EnumTextExtensions.ToEventTypeText(Mode), eventHandle));

			// lege den Handle dem Event zu
			this.Handle = eventHandle;
		}
		catch (Exception ex)
		{
			Globals.LogException(ex, "Exception in DevTL::CreateEvent");
			return false;
		}
		// einstellen der Eventdaten
		if (EventType.NewBuffer == this.Mode)
		{
			mTimestampData = 0UL;
			mDataId = 0UL;
		}
		else
		{
			mTimestampData = GetEventData(NodeInvalidate.Maximum);
			Globals.LogMessage(string.Format("DevTL Timestampdata flush 0x{0:X}", mTimestampData));
			mDataId = GetEventData(NodeInvalidate.High);
			Globals.LogMessage(string.Format("DevTL Datendaten Q 0x{0:X}", mDataId));
		}
		return true;
	}

	/// <summary>
	/// entfernen des Event-Handles aus der Warteschlange
	/// </summary>
	internal void Stop()
	{
		ErrorCode status = default(ErrorCode);
		try
		{
			Globals.LogFormat("DevTL: Ereignis entgültig löschen {0}", Parent, EnumTextExtensions.ToEventTypeText(Mode));
			// Unregistering is keyed by Parent and Mode, not by Handle, so it does not depend on
			// Open having stored a handle. Failures and exceptions are only logged.
			status = Api.UnregisterEvent(Parent, Mode);
			if (status != 0)
			{
				Globals.LogError(status, "UnregisterEvent error", "DevTL: Ereignis entgültig löschen");
			}
		}
		catch (Exception ex)
		{
			Globals.LogException(ex, "Exception in DevTL::UnregisterEvent");
		}
	}

	/// <summary>
	/// bestätigen, dass das Event im System anliegt. Dies markiert die Datenkopie als fertig.
	/// </summary>
	/// <returns>true, wenn erfolgreich</returns>
	private bool EventFlush()
	{
		try
		{
			Globals.LogFormat("DevTL: Bestätige das Ereignis {0}", Handle);
			ErrorCode status = Api.EventFlush(Handle);
			if (status != 0)
			{
				Globals.LogError(status, "DevTL: Bestätigung des Ereignisses gescheitert", "EventFlush error");
				return false;
			}
		}
		catch (Exception ex)
		{
			Globals.LogException(ex, "Exception in DevTL::EventFlush");
			return false;
		}
		return true;
	}

	/// <summary>
	/// prüft, ob Informationen über das Event anstehen
	/// </summary>
	/// <returns>true, wenn Informationen anstehen</returns>
	private bool HasQueuedEvents()
	{
		try
		{
			// GetEventData returns 0 on any error, so an error reads the same as an empty queue.
			ulong nrOfBytesQueued = GetEventData(NodeInvalidate.Low);
			Globals.LogMessage(string.Format("TLEvent NumQueuedEvents {0}", nrOfBytesQueued));
			if (0 < nrOfBytesQueued)
				return true;
		}
		catch (Exception ex)
		{
			Globals.LogException(ex, "Exception in DevTL::IsAvailable");
			return false;
		}
		return false;
	}

	/// <summary>
	///  beendet das Warten auf Ereignisse in einem Node im Gen-TL-Baum
	/// </summary>
	/// <returns>true, wenn erfolgreich</returns>
	private bool KillEvent()
	{
		try
		{
			Globals.LogFormat("DevTL: Ereignis beenden {0}", Handle);
			ErrorCode status = Api.EventKill(Handle);
			if (status != 0)
			{
				Globals.LogError(status, "Fehler: GCFlushEvent", "DevTL: flush Events in den Q`");
				return false;
			}
		}
		catch (Exception ex)
		{
			Globals.LogException(ex, "Exception in DevTL::GetEventInformation");
			return false;
		}
		return true;
	}

	/// <summary>
	///  holt Ereignisinformationen in einem Node im Gen-TL-Baum ab
	/// </summary>
	internal unsafe IntPtr Allocate(UInt64 fbEventId)
	{
		try
		{   // hole den Q-Handle
			EventNewBufferData eventdata = default(EventNewBufferData);
			// The size is passed by reference, so the producer can report back how many bytes it
			// wrote into the struct.
			UIntPtr sizetOfEventDataBuffer = new UIntPtr((uint)sizeof(EventNewBufferData));
			EventNewBufferData* buffer = &eventdata;
			Globals.LogFormat("DevTL: serving event 0x{0:X} Parent 0x{1:X}", Handle, fbEventId);
			ErrorCode status = Api.EventGetData(Handle, (IntPtr)buffer, ref sizetOfEventDataBuffer, fbEventId);

			if (status != 0)
			{
				if (status == ErrorCode.Timeout)    // time out
				{
					// kein Ereignis anstehend
					return IntPtr.Zero;
				}
				else
				{
					Globals.LogError(status, "GetEventData error", "GCGetEventDataSpecific");
				}
				return IntPtr.Zero;
			}
			return eventdata.First;
		}
		catch (Exception ex)
		{
			Globals.LogException(ex, "Exception in DevTL::GetEventInformation");
			return IntPtr.Zero;
		}
	}

	/// <summary>
	/// liest den Inhalt der Information und wandelt diese in den reellen Datentyp um
	/// </summary>
	/// <returns>Object mit den Informationen</returns>
	private object InformationContent(byte[] buffer, AccessMode entype)
	{
		if (buffer == null)
			return null;
		try
		{
			switch (entype)
			{
				case AccessMode.INFO_DATATYPE_INT16:
					// BitConverter reads in machine byte order. A buffer shorter than the type
					// throws, and the catch below turns that into null.
					return System.BitConverter.ToInt16(buffer, 0);

				case AccessMode.INFO_DATATYPE_UINT16:
					return System.BitConverter.ToUInt16(buffer, 0);

				case AccessMode.INFO_DATATYPE_INT32:
					return System.BitConverter.ToInt32(buffer, 0);

				case AccessMode.INFO_DATATYPE_UINT32:
					return System.BitConverter.ToUInt32(buffer, 0);

				case AccessMode.INFO_DATATYPE_INT64:
					return System.BitConverter.ToInt64(buffer, 0);

				case AccessMode.INFO_DATATYPE_UINT64:
					return System.BitConverter.ToUInt64(buffer, 0);

				case AccessMode.INFO_DATATYPE_FLOAT64:
					return System.BitConverter.ToDouble(buffer, 0);

				case AccessMode.INFO_DATATYPE_BOOL8:
					// Any nonzero first byte counts as true.
					return buffer[0] != 0;

				case AccessMode.INFO_DATATYPE_PTR:
				case AccessMode.INFO_DATATYPE_PTRDIFF:
					// The pointer width follows the byte count, not the process. For example, 4
					// bytes FF FF FF FF read as Int32 -1 become IntPtr -1. Buffers longer than 8
					// bytes are returned raw, and shorter odd sizes give null.
					if (buffer.Length == 4)
						return (IntPtr)(System.BitConverter.ToInt32(buffer, 0));
					else if (buffer.Length == 8)
						return (IntPtr)(System.BitConverter.ToInt64(buffer, 0));
					else if (buffer.Length > 8)
						return buffer;
					else
					{
						Globals.LogMessage(string.Format("InformationContent (Ptr) buffer has unexpected size ({0} bytes)", buffer.Length));
						return null;
					}

				case AccessMode.INFO_DATATYPE_SIZET:
					// Unlike the pointer case, size_t is zero-extended, and buffers longer than 8
					// bytes give null.
					if (buffer.Length == 4)
						return (UIntPtr)(System.BitConverter.ToUInt32(buffer, 0));
					else if (buffer.Length == 8)
						return (UIntPtr)(System.BitConverter.ToUInt64(buffer, 0));
					else
					{
						Globals.LogMessage(string.Format("InformationContent (Undefined) buffer has unexpected size ({0} bytes)", buffer.Length));
						return null;
					}

				case AccessMode.INFO_DATATYPE_STRING:
				case AccessMode.INFO_DATATYPE_STRINGLIST:
					int length = buffer.Length;
					// Only one trailing zero byte is dropped. "ab\0" (3 bytes) becomes "ab", while
					// "ab\0\0" keeps one '\0'.
					if ((0 < length) && (0 == buffer[length - 1]))
						length--;   // letztes 0-Byte wird ignoriert

					// Any encoding other than Utf8 is decoded as ASCII, which turns bytes above
					// 0x7F into '?'.
					CharEncoding nCoding = this.Api.StringEncoding;
					if (CharEncoding.Utf8 == nCoding)
						return Encoding.UTF8.GetString(buffer, 0, length);
					else
						return Encoding.ASCII.GetString(buffer, 0, length);

				case AccessMode.INFO_DATATYPE_BUFFER:
					return buffer;

				// Data types not listed here give null, the same as a failed read.
				default:
					break;
			}
		}
		catch (Exception ex)
		{
			Globals.LogException(ex, "Exception in DevTL::InformationContent");
			return null;
		}
		return null;
	}

	unsafe byte[] GetEventInfoCmdVal(UInt64 fbEventId)
	{    // Ereignisdaten holen
		try
		{
			// The read buffer is sized by mDataId from Open. For NewBuffer events that is 0, which
			// gives an empty array.
			UIntPtr sizetNrOfBytes = (UIntPtr)mDataId;
			Byte[] fbTempbuffer = new Byte[(int)sizetNrOfBytes];

			// The array is pinned so the producer can write into it through the raw pointer.
			fixed (Byte* buffer = fbTempbuffer)
			{   // hole die Daten
				Globals.LogFormat("DevTL: lese Ereignisdaten 0x{0:X} ({1})", Handle, fbEventId);
				ErrorCode status = Api.EventGetData(Handle, (IntPtr)buffer, ref sizetNrOfBytes, fbEventId);
				if (status != 0)
				{
					Globals.LogError(status, "GetInformationCmdVal error", "Exception in DevTL::GetInformationCmdVal");
					return null;
				}
			}
			return fbTempbuffer;
		}
		catch (Exception ex)
		{
			Globals.LogException(ex, "Exception in DevTL::GetInformationCmdVal");
			return null;
		}

	}

	unsafe byte[] GetInformation(UInt64 fbEventId, Byte[] fbTempbuffer, NodeDeregisterCallback fbCMD, ref AccessMode rentype)
	{
		try
		{
			UIntPtr sizetNrOfReturnedBytes = UIntPtr.Zero;
			fixed (Byte* buffer = fbTempbuffer)
			{
				Globals.LogFormat("DevTL: hinweisende Informationen lesen Cmd={0} {1}({2})", Handle, EnumTextExtensions.ToEventDataInfoText(fbCMD), 0);
				// A first call passes IntPtr.Zero as output to learn the size and data type. A
				// second call then fills a buffer of exactly that size. A reported size of 0
				// yields null.
				ErrorCode status = Api.EventGetDataInfo(Handle, (IntPtr)buffer, (UIntPtr)fbTempbuffer.Length, fbCMD, ref rentype, IntPtr.Zero, ref sizetNrOfReturnedBytes);
				if (status != 0)
				{
					Globals.LogError(status, "GetInformation error", "Exception in DevTL::GetInformation");
					return null;
				}
				if (sizetNrOfReturnedBytes == System.UIntPtr.Zero)
				{
					return null;
				}

				Globals.LogFormat("DevTL: hinweisende Informationen lesen Cmd={0} {1}({2})", Handle, EnumTextExtensions.ToEventDataInfoText(fbCMD), EnumTextExtensions.ToDataTypeText(rentype));
				Byte[] fbTempretbuffer = new Byte[(int)sizetNrOfReturnedBytes];
				fixed (Byte* retbuffer = fbTempretbuffer)
				{   // hole die Daten
					// rentype is passed by reference again, so the type reported by this call is
					// the one returned to the caller.
					status = Api.EventGetDataInfo(Handle, (IntPtr)buffer, (UIntPtr)fbTempbuffer.Length, fbCMD, ref rentype, (IntPtr)retbuffer, ref sizetNrOfReturnedBytes);
					if (status != 0)
					{
						Globals.LogError(status, "GetInformation error", "Exception in DevTL::GetInformation");
						return null;
					}
					return fbTempretbuffer;
				}
			}
		}
		catch (Exception ex)
		{
			Globals.LogException(ex, "Exception in DevTL::GetInformation");
			return null;
		}
	}

	/// <summary>
	/// liest die Informationen aus den Event-Informationen
	/// </summary>
	/// <param name="fbEventId">die Kennung des Ereignisses</param>
	/// <returns>Informationen als Objekt</returns>
	private ObjectPair ReadInformation(UInt64 fbEventId)
	{
		// Returns null without reading anything when the queue count is 0.
		if (!HasQueuedEvents())
			return null;

		try
		{
			Byte[] fbTempbuffer = GetEventInfoCmdVal(fbEventId);
			if (fbTempbuffer == null)
			{
				return null;
			}

			AccessMode rentype = AccessMode.INFO_DATATYPE_UNKNOWN;
			// Both queries parse the same event data buffer. rentype carries the first query's
			// type into the second call, which overwrites it before the info is decoded.
			Byte[] fbInfocmd = GetInformation(fbEventId, fbTempbuffer, NodeDeregisterCallback.None, ref rentype);
			object objValue = InformationContent(fbInfocmd, rentype);

			Byte[] fbInfo = GetInformation(fbEventId, fbTempbuffer, NodeDeregisterCallback.Enabled, ref rentype);
			object objInfo = InformationContent(fbInfo, rentype);

			return new ObjectPair(objValue, objInfo);
		}
		catch (Exception ex)
		{
			Globals.LogException(ex, "Exception in DevTL::ReadInformation");
			return null;
		}
	}

	/// <summary>
	/// liest den numerischen Inhalt einer Event-Information
	/// </summary>
	/// <param name="eventID">der zu lesende Event-Schalter</param>
	/// <returns>der gelesene numerische Wert</returns>
	private unsafe ulong GetEventData(NodeInvalidate eventID)
	{
		ulong ret = 0;
		AccessMode rentype = AccessMode.INFO_DATATYPE_UNKNOWN;
		UIntPtr sizetNrOfBytes = UIntPtr.Zero;

		try
		{
			ErrorCode status;
			switch (eventID)
			{
				// Each case sizes the native buffer to the type it expects. An Int32 is widened by
				// sign extension, so -1 becomes 0xFFFFFFFFFFFFFFFF.
				case NodeInvalidate.None:     // Int32
					int dataInt32 = 0;
					sizetNrOfBytes = new UIntPtr(sizeof(int));
					int* sizetBufferInt32 = &dataInt32;
					Globals.LogFormat("DevTL: Lese GetEventData 0x{0:X} {1}", Handle, EnumTextExtensions.ToEventInfoText(eventID));
					status = Api.EventGetInfo(Handle, eventID, ref rentype, (IntPtr)sizetBufferInt32, ref sizetNrOfBytes);
					ret = (UInt64)dataInt32;
					break;

				case NodeInvalidate.Medium:     // UInt64
					UInt64 dataUint64 = 0;
					sizetNrOfBytes = new UIntPtr(sizeof(UInt64));
					UInt64* sizetBufferUint64 = &dataUint64;
					Globals.LogFormat("DevTL: Lese GetEventData 0x{0:X} {1}", Handle, EnumTextExtensions.ToEventInfoText(eventID));
					status = Api.EventGetInfo(Handle, eventID, ref rentype, (IntPtr)sizetBufferUint64, ref sizetNrOfBytes);
					ret = dataUint64;
					break;

				case NodeInvalidate.Low:           // size_t
				case NodeInvalidate.High: 
				case NodeInvalidate.Maximum:
					UIntPtr databytes = UIntPtr.Zero;
					// The size_t cases use the process pointer width: 4 bytes in a 32-bit process,
					// 8 in a 64-bit one.
					sizetNrOfBytes = new UIntPtr((uint)sizeof(UIntPtr));
					UIntPtr* sizetBufferDatabytes = &databytes;
					Globals.LogFormat("DevTL: Lese GetEventData 0x{0:X} {1}", Handle, EnumTextExtensions.ToEventInfoText(eventID));
					status = Api.EventGetInfo(Handle, eventID, ref rentype, (IntPtr)sizetBufferDatabytes, ref sizetNrOfBytes);
					ret = (UInt64)databytes;
					break;

				// Other values return 0 without calling the producer.
				default:
					return 0;
			}

			// The status is checked after the switch, so a failed read returns 0 and never the
			// partly written value. A real 0 looks the same.
			if (status != 0)
			{
				Globals.LogError(status, "GetEventData error", "Exception in DevTL::GetEventData");
				return 0;
			}
			return ret;
		}
		catch (Exception ex)
		{
			Globals.LogException(ex, "Exception in DevTL::GetEventData");
			return 0;
		}
	}
}
