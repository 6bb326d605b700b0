/*
 * Wraps one native acquisition buffer that belongs to a DataStream. It exposes the buffer's info
 * and per-part info as properties and getter methods, and each read makes a fresh call through the
 * GenTlProducer function table, passing the stream's native handle and this buffer's Handle. Most
 * queries go through ReadInfo or ReadPartInfo. A non-success ErrorCode or an exception becomes a
 * logged fallback value instead of being thrown. NodeMap instances are tracked in a locked set
 * through RegisterHandler, and QueueBuffer detaches all of them before handing the buffer back to
 * the producer. Dispose unsubscribes from EventManager and drops the function table.
 */
using System;
using System.Collections.Generic;
namespace EvvoVik
{
	public sealed class Buffer : IEventHandling, IDisposable
	{
		/// <summary>
		/// NodeMaps currently tied to this buffer. The set is its own lock object for
		/// RegisterHandler, UnregisterHandler and DetachAllHandlers, and being a HashSet it keeps a
		/// handler at most once.
		/// </summary>
		private readonly HashSet<NodeMap> handlers;
		internal readonly DataStream Stream;
		/// <summary>
		/// Function table used for every native call. Dispose(true) sets it to null, and later
		/// reads then throw NullReferenceException inside their try blocks, so they return their
		/// fallback values.
		/// </summary>
		internal GenTlProducer Functions;
		/// <summary>
		/// Native buffer handle, always passed together with Stream.NativeHandle, because the
		/// producer calls address a buffer through its stream.
		/// </summary>
		internal nint Handle;
		/// <summary>
		/// None of these properties cache anything. Each get issues a new native query, and a
		/// failed query returns 0, false or IntPtr.Zero, which a caller cannot tell apart from a
		/// genuine zero.
		/// </summary>
		public ulong FrameID
		{
			get
			{
				return ReadFrameId();
			}
		}
		public ulong Height
		{
			get
			{
				return ReadHeight();
			}
		}
		public bool IsAcquiring
		{
			get
			{
				return ReadIsAcquiring();
			}
		}
		public bool IsIncomplete
		{
			get
			{
				return ReadIsIncomplete();
			}
		}
		public bool IsQueued
		{
			get
			{
				return ReadIsQueued();
			}
		}
		/// <summary>
		/// Address of the buffer's data, read as a native-sized pointer through InfoCommand3.Base.
		/// IntPtr.Zero means the query failed.
		/// </summary>
		public nint MemoryPointer
		{
			get
			{
				return ReadMemoryPointer();
			}
		}
		/// <summary>
		/// Reports 0 both when the producer lacks the number-of-parts entry and when the query
		/// fails, so the per-part getters should only be used with indexes below a nonzero count.
		/// </summary>
		public uint NumParts
		{
			get
			{
				return ReadNumParts();
			}
		}
		public DataStream Parent
		{
			get
			{
				return Stream;
			}
		}
		/// <summary>
		/// The raw ulong is cast straight to the enum, so a value the enum does not define passes
		/// through unchanged.
		/// </summary>
		public BufferPayloadTypeInfo PayloadType
		{
			get
			{
				return (BufferPayloadTypeInfo)ReadPayloadType();
			}
		}
		public ulong PixelFormat
		{
			get
			{
				return ReadPixelFormat();
			}
		}
		public BufferPixelFormatNamespaceInfo PixelFormatNamespace
		{
			get
			{
				return (BufferPixelFormatNamespaceInfo)ReadPixelFormatNamespace();
			}
		}
		public ulong Size
		{
			get
			{
				return ReadSize();
			}
		}
		public ulong SizeFilled
		{
			get
			{
				return ReadSizeFilled();
			}
		}
		public ulong TimeStamp
		{
			get
			{
				return ReadTimeStamp();
			}
		}
		public ulong Width
		{
			get
			{
				return ReadWidth();
			}
		}
		public ulong XOffset
		{
			get
			{
				return ReadXOffset();
			}
		}
		public ulong YOffset
		{
			get
			{
				return ReadYOffset();
			}
		}
		/// <summary>
		/// Only stores references. No native call happens here, and the handler set starts empty.
		/// </summary>
		internal Buffer(nint handle, DataStream stream, GenTlProducer functions)
		{
			Stream = stream;
			Handle = handle;
			Functions = functions;
			handlers = new HashSet<NodeMap>();
		}
		/// <summary>
		/// The finalizer passes false, and Dispose(false) does nothing, so a buffer that is never
		/// disposed stays registered with EventManager.
		/// </summary>
		~Buffer()
		{
			Dispose(disposing: false);
		}
		public void DeRegisterEvents()
		{
			EventManager.UnregisterBuffer(this);
		}
		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Meant to be paired with GetCustomInfoSize. Ask for the byte count first, then pass it as
		/// size so the array matches what the producer will write.
		/// </summary>
		public byte[] GetCustomInfoData(int ID, int size)
		{
			return ReadCustomInfoData(ID, size);
		}
		public ulong GetCustomInfoSize(int ID)
		{
			return ReadCustomInfoSize(ID);
		}
		/// <summary>
		/// Returns false if the producer rejects the buffer or if anything throws. It also returns
		/// false after Dispose, because the function table is then null.
		/// </summary>
		public bool QueueBuffer()
		{
			return Queue();
		}
		/// <summary>
		/// Subscribes executionMethod through EventManager for the given ID on this buffer.
		/// DeRegisterEvents, or Dispose, removes this buffer's registrations.
		/// </summary>
		public void RegisterCustomEvent(int ID, Action<object, object> executionMethod)
		{
			EventManager.SubscribeBuffer(ID, this, executionMethod);
		}
		public void RegisterEvents()
		{
			EventManager.AttachBuffer(this);
		}
		/// <summary>
		/// Every part getter forwards idxPart unvalidated. ReadPartInfo casts it to uint, so a
		/// negative index becomes a large unsigned index, and the producer's error status then
		/// yields the getter's fallback.
		/// </summary>
		public ulong GetPartDataFormat(int idxPart)
		{
			return ReadPartDataFormat(idxPart);
		}
		public BufferPixelFormatNamespaceInfo GetPartDataFormatNamespace(int idxPart)
		{
			return (BufferPixelFormatNamespaceInfo)ReadPartDataFormatNamespace(idxPart);
		}
		public ulong GetPartDataPurposeID(int idxPart)
		{
			return ReadPartDataPurposeId(idxPart);
		}
		public ulong GetPartDataSize(int idxPart)
		{
			return ReadPartDataSize(idxPart);
		}
		public BufferPartDataTypeInfo GetPartDataType(int idxPart)
		{
			return (BufferPartDataTypeInfo)ReadPartDataType(idxPart);
		}
		public ulong GetPartHeight(int idxPart)
		{
			return ReadPartHeight(idxPart);
		}
		public nint GetPartMemoryPointer(int idxPart)
		{
			return ReadPartMemoryPointer(idxPart);
		}
		public ulong GetPartRegionID(int idxPart)
		{
			return ReadPartRegionId(idxPart);
		}
		public ulong GetPartSourceID(int idxPart)
		{
			return ReadPartSourceId(idxPart);
		}
		public ulong GetPartWidth(int idxPart)
		{
			return ReadPartWidth(idxPart);
		}
		public ulong GetPartXOffset(int idxPart)
		{
			return ReadPartXOffset(idxPart);
		}

		public ulong GetPartYOffset(int idxPart)
		{
			return ReadPartYOffset(idxPart);
		}
		/// <summary>
		/// Managed cleanup runs only when disposing is true. Nothing here frees the native Handle,
		/// which stays owned by the producer and stream.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				DeRegisterEvents();
				Functions = null;
			}
		}
		/// <summary>
		/// Unlike most readers, this calls the table entry directly and first checks it for null,
		/// because not every producer supplies a number-of-parts function. A missing function
		/// reports 0 parts instead of failing.
		/// </summary>
		private uint ReadNumParts()
		{
			try
			{
				uint numParts = 0u;
				if (Functions.StreamGetNumBufferParts != null)
				{
					Globals.LogCall(StringDecoder.Decode("ï»¿", 59173), new object[2] { Stream.NativeHandle, Handle });
					ErrorCode status = Functions.StreamGetNumBufferParts(Stream.NativeHandle, Handle, ref numParts);
					if (status != ErrorCode.None)
					{
						Globals.LogError(status, StringDecoder.Decode("ï»¿", 60520), StringDecoder.Decode("ï»¿", 63675));
						return 0u;
					}
				}
				else
				{
					numParts = 0u;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("ï»¿", 57759), numParts));
				return numParts;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("ï»¿", 63675));
				return 0u;
			}
		}
		/// <summary>
		/// Handlers are detached before the native queue call. That way no NodeMap still points at
		/// this buffer once the producer may refill it, even if queueing then fails.
		/// </summary>
		private bool Queue()
		{
			try
			{
				DetachAllHandlers();
				Globals.LogCall(StringDecoder.Decode("", 61380), new object[2] { Stream.NativeHandle, Handle });
				ErrorCode status = Functions.StreamQueueBuffer(Stream.NativeHandle, Handle);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 57782), StringDecoder.Decode("", 60051));
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 60051));
				return false;
			}
		}
		/// <summary>
		/// Copies raw info bytes for an arbitrary command ID into a new array of the requested
		/// size. A negative size makes the allocation throw OverflowException, which is caught and
		/// yields null. A size of 0 pins an empty array, and the call gets a null pointer with
		/// length 0.
		/// </summary>
		private unsafe byte[] ReadCustomInfoData(int id, int size)
		{
			try
			{
				byte[] data = new byte[size];
				AccessMode type = AccessMode.Raw;
				// length passes the array capacity to the producer. Whatever length the producer
				// writes back is ignored, so the returned array always has the requested size,
				// with any unwritten tail left as zeros.
				nuint length = (nuint)data.Length;
				// The array is pinned only for the duration of the native call, so the garbage
				// collector cannot move it while the producer writes through the pointer.
				fixed (byte* pointer = data)
				{
					Globals.LogCall(StringDecoder.Decode("", 57730), new object[3] { Stream.NativeHandle, Handle, EnumTextExtensions.ToBufferInfoText((InfoCommand3)id) });
					ErrorCode status = Functions.StreamGetBufferInfo(Stream.NativeHandle, Handle, (InfoCommand3)id, ref type, (IntPtr)pointer, ref length);
					if (status != ErrorCode.None)
					{
						Globals.LogError(status, StringDecoder.Decode("", 61171), StringDecoder.Decode("", 59225));
						return null;
					}
				}
				return data;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 57704));
				return null;
			}
		}
		/// <summary>
		/// Size-query form of the buffer-info call. A zero pointer with size 0 asks the producer
		/// only to report, in size, how many bytes the info needs.
		/// </summary>
		private ulong ReadCustomInfoSize(int id)
		{
			try
			{
				AccessMode type = AccessMode.Unknown;
				nuint size = UIntPtr.Zero;
				Globals.LogCall(StringDecoder.Decode("", 61755), new object[4] { Stream.NativeHandle, Handle, EnumTextExtensions.ToBufferInfoText((InfoCommand3)id), 0 });
				ErrorCode status = Functions.StreamGetBufferInfo(Stream.NativeHandle, Handle, (InfoCommand3)id, ref type, IntPtr.Zero, ref size);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 60471), StringDecoder.Decode("", 60364));
					return 0ul;
				}
				// nuint widens to ulong implicitly, so the returned value is never truncated.
				return size;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 60364));
				return 0ul;
			}
		}
		private ulong ReadFrameId()
		{
			try
			{
				nuint frameId;
				ErrorCode status = ReadInfo<nuint>(InfoCommand3.FrameId, out frameId);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 60108), StringDecoder.Decode("", 62475));
					return 0ul;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 63561), frameId));
				return frameId;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 62475));
				return 0ul;
			}
		}
		private ulong ReadHeight()
		{
			try
			{
				nuint height;
				ErrorCode status = ReadInfo<nuint>(InfoCommand3.Height, out height);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 62881), StringDecoder.Decode("", 62665));
					return 0ul;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 62913), height));
				return height;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 62665));
				return 0ul;
			}
		}
		private bool ReadIsAcquiring()
		{
			try
			{
				byte isAcquiring;
				ErrorCode status = ReadInfo<byte>(InfoCommand3.IsAcquiring, out isAcquiring);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 62568), StringDecoder.Decode("", 61290));
					return false;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 60265), isAcquiring));
				// The producer reports flags as a single byte, and any nonzero value counts as
				// true.
				return isAcquiring != 0;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 61290));
				return false;
			}
		}
		private bool ReadIsIncomplete()
		{
			try
			{
				byte isIncomplete;
				ErrorCode status = ReadInfo<byte>(InfoCommand3.IsIncomplete, out isIncomplete);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 57877), StringDecoder.Decode("", 58195));
					return false;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 63710), isIncomplete));
				return isIncomplete != 0;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 58195));
				return false;
			}
		}
		private bool ReadIsQueued()
		{
			try
			{
				byte isQueued;
				ErrorCode status = ReadInfo<byte>(InfoCommand3.IsQueued, out isQueued);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 62125), StringDecoder.Decode("", 63024));
					return false;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 57633), isQueued));
				return isQueued != 0;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 63024));
				return false;
			}
		}
		private nint ReadMemoryPointer()
		{
			try
			{
				nint pointer;
				ErrorCode status = ReadInfo<nint>(InfoCommand3.Base, out pointer);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 60709), StringDecoder.Decode("", 57710));
					return IntPtr.Zero;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 57891), pointer));
				return pointer;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 62204));
				return IntPtr.Zero;
			}
		}
		private ulong ReadPayloadType()
		{
			try
			{
				nuint payloadType;
				ErrorCode status = ReadInfo<nuint>(InfoCommand3.PayloadType, out payloadType);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 61655), StringDecoder.Decode("", 57847));
					return 0ul;
				}
				// Only the log text casts through uint to PixelNamespaceValue. The full ulong is
				// returned unchanged.
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 61161), EnumTextExtensions.ToPayloadTypeText((PixelNamespaceValue)(uint)payloadType)));
				return payloadType;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 57847));
				return 0ul;
			}
		}
		private ulong ReadPixelFormat()
		{
			try
			{
				ulong pixelFormat;
				ErrorCode status = ReadInfo<ulong>(InfoCommand3.PixelFormat, out pixelFormat);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 63708), StringDecoder.Decode("", 63697));
					return 0ul;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 61910), pixelFormat));
				return pixelFormat;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 63697));
				return 0ul;
			}
		}
		private ulong ReadPixelFormatNamespace()
		{
			try
			{
				ulong pixelFormatNamespace;
				ErrorCode status = ReadInfo<ulong>(InfoCommand3.PixelFormatNamespace, out pixelFormatNamespace);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 62536), StringDecoder.Decode("", 57905));
					return 0ul;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 62271), pixelFormatNamespace));
				return pixelFormatNamespace;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 57905));
				return 0ul;
			}
		}
		private ulong ReadSize()
		{
			try
			{
				nuint size;
				ErrorCode status = ReadInfo<nuint>(InfoCommand3.Size, out size);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 61107), StringDecoder.Decode("", 60487));
					return 0ul;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 59516), size));
				return size;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 60487));
				return 0ul;
			}
		}
		private ulong ReadSizeFilled()
		{
			try
			{
				nuint sizeFilled;
				ErrorCode status = ReadInfo<nuint>(InfoCommand3.SizeFilled, out sizeFilled);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 63574), StringDecoder.Decode("", 60686));
					return 0ul;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 59157), sizeFilled));
				return sizeFilled;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 60686));
				return 0ul;
			}
		}
		private ulong ReadTimeStamp()
		{
			try
			{
				ulong timeStamp;
				ErrorCode status = ReadInfo<ulong>(InfoCommand3.Timestamp, out timeStamp);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 57660), StringDecoder.Decode("", 62316));
					return 0ul;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 58932), timeStamp));
				return timeStamp;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 59228));
				return 0ul;
			}
		}
		private ulong ReadWidth()
		{
			try
			{
				nuint width;
				ErrorCode status = ReadInfo<nuint>(InfoCommand3.Width, out width);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 63287), StringDecoder.Decode("", 61632));
					return 0ul;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 61045), width));
				return width;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 61632));
				return 0ul;
			}
		}
		private ulong ReadXOffset()
		{
			try
			{
				nuint xOffset;
				ErrorCode status = ReadInfo<nuint>(InfoCommand3.XOffset, out xOffset);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 59776), StringDecoder.Decode("", 57697));
					return 0ul;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 63439), xOffset));
				return xOffset;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 57697));
				return 0ul;
			}
		}
		private ulong ReadYOffset()
		{
			try
			{
				nuint yOffset;
				ErrorCode status = ReadInfo<nuint>(InfoCommand3.YOffset, out yOffset);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 58997), StringDecoder.Decode("", 60841));
					return 0ul;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 62740), yOffset));
				return yOffset;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 60841));
				return 0ul;
			}
		}
		private ulong ReadPartDataFormat(int partIndex)
		{
			try
			{
				ulong dataFormat;
				ErrorCode status = ReadPartInfo<ulong>(partIndex, PartInfoCommand.DataFormat, out dataFormat);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 58648), StringDecoder.Decode("", 60940));
					return 0ul;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 59778), dataFormat));
				return dataFormat;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 60940));
				return 0ul;
			}
		}
		private ulong ReadPartDataFormatNamespace(int partIndex)
		{
			try
			{
				ulong dataFormatNamespace;
				ErrorCode status = ReadPartInfo<ulong>(partIndex, PartInfoCommand.DataFormatNamespace, out dataFormatNamespace);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 57549), StringDecoder.Decode("", 60841));
					return 0ul;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 59366), dataFormatNamespace));
				return dataFormatNamespace;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 60841));
				return 0ul;
			}
		}
		/// <summary>
		/// A failed status returns ulong.MaxValue here, while an exception returns 0. The region
		/// and source ID readers below behave the same way.
		/// </summary>
		private ulong ReadPartDataPurposeId(int partIndex)
		{
			try
			{
				ulong dataPurposeId;
				ErrorCode status = ReadPartInfo<ulong>(partIndex, PartInfoCommand.DataPurposeId, out dataPurposeId);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 58342), StringDecoder.Decode("", 61557));
					return ulong.MaxValue;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 61827), dataPurposeId));
				return dataPurposeId;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 61557));
				return 0ul;
			}
		}
		private ulong ReadPartDataSize(int partIndex)
		{
			try
			{
				nuint dataSize;
				ErrorCode status = ReadPartInfo<nuint>(partIndex, PartInfoCommand.DataSize, out dataSize);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 63079), StringDecoder.Decode("", 58054));
					return 0ul;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 61426), dataSize));
				return dataSize;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 58054));
				return 0ul;
			}
		}
		private ulong ReadPartDataType(int partIndex)
		{
			try
			{
				nuint dataType;
				ErrorCode status = ReadPartInfo<nuint>(partIndex, PartInfoCommand.DataType, out dataType);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 60255), StringDecoder.Decode("", 62985));
					return 0ul;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 63025), EnumTextExtensions.ToPartDataTypeText((Channel)(uint)dataType)));
				return dataType;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 62985));
				return 0ul;
			}
		}
		private ulong ReadPartHeight(int partIndex)
		{
			try
			{
				nuint height;
				ErrorCode status = ReadPartInfo<nuint>(partIndex, PartInfoCommand.Height, out height);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 62661), StringDecoder.Decode("", 61418));
					return 0ul;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 60657), height));
				return height;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 61418));
				return 0ul;
			}
		}
		private nint ReadPartMemoryPointer(int partIndex)
		{
			try
			{
				nint pointer;
				ErrorCode status = ReadPartInfo<nint>(partIndex, PartInfoCommand.Base, out pointer);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 59996), StringDecoder.Decode("", 62442));
					return IntPtr.Zero;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 60001), pointer));
				return pointer;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 62442));
				return IntPtr.Zero;
			}
		}
		private ulong ReadPartRegionId(int partIndex)
		{
			try
			{
				ulong regionId;
				ErrorCode status = ReadPartInfo<ulong>(partIndex, PartInfoCommand.RegionId, out regionId);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 57420), StringDecoder.Decode("", 62681));
					return ulong.MaxValue;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 58280), regionId));
				return regionId;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 62681));
				return 0ul;
			}
		}
		private ulong ReadPartSourceId(int partIndex)
		{
			try
			{
				ulong sourceId;
				ErrorCode status = ReadPartInfo<ulong>(partIndex, PartInfoCommand.SourceId, out sourceId);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 60543), StringDecoder.Decode("", 63161));
					return ulong.MaxValue;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 58111), sourceId));
				return sourceId;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 63161));
				return 0ul;
			}
		}
		private ulong ReadPartWidth(int partIndex)
		{
			try
			{
				nuint width;
				ErrorCode status = ReadPartInfo<nuint>(partIndex, PartInfoCommand.Width, out width);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 61078), StringDecoder.Decode("", 58636));
					return 0ul;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 57996), width));
				return width;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 58636));
				return 0ul;
			}
		}
		private ulong ReadPartXOffset(int partIndex)
		{
			try
			{
				nuint xOffset;
				ErrorCode status = ReadPartInfo<nuint>(partIndex, PartInfoCommand.XOffset, out xOffset);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 60142), StringDecoder.Decode("", 63452));
					return 0ul;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 57593), xOffset));
				return xOffset;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 63452));
				return 0ul;
			}
		}
		private ulong ReadPartYOffset(int partIndex)
		{
			try
			{
				nuint yOffset;
				ErrorCode status = ReadPartInfo<nuint>(partIndex, PartInfoCommand.YOffset, out yOffset);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 62524), StringDecoder.Decode("", 58909));
					return 0ul;
				}
				Globals.LogFormat(string.Format(StringDecoder.Decode("", 63741), yOffset));
				return yOffset;
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 58909));
				return 0ul;
			}
		}
		/// <summary>
		/// Adding a handler that is already present only logs a message, and the set stays
		/// unchanged.
		/// </summary>
		internal void RegisterHandler(NodeMap handler)
		{
			lock (handlers)
			{
				if (!handlers.Add(handler))
				{
					Globals.LogMessage(string.Format(StringDecoder.Decode("", 60883), Handle));
				}
			}
		}
		/// <summary>
		/// Removing a handler that is not present only logs a message, without failing.
		/// </summary>
		internal void UnregisterHandler(NodeMap handler)
		{
			lock (handlers)
			{
				if (!handlers.Remove(handler))
				{
					Globals.LogMessage(string.Format(StringDecoder.Decode("", 61624), Handle));
				}
			}
		}
		/// <summary>
		/// Clears the buffer link on every tracked NodeMap by passing null to AttachBuffer. The set
		/// itself is not cleared here.
		/// </summary>
		internal void DetachAllHandlers()
		{
			lock (handlers)
			{
				if (handlers.Count != 0)
				{
					// The loop runs over an array copy rather than the set itself. If AttachBuffer
					// changes the set during the loop, enumerating the HashSet directly would
					// throw. The lock is re-entrant, so the same thread can still take it inside
					// AttachBuffer.
					NodeMap[] snapshot = new NodeMap[handlers.Count];
					handlers.CopyTo(snapshot);
					foreach (NodeMap handler in snapshot)
					{
						handler.AttachBuffer(null);
					}
				}
			}
		}
		/// <summary>
		/// Reads the buffer's chunk descriptors with a two-call pattern: first ask for the count,
		/// then fill an array of that length. null means one of several things: no chunk function,
		/// no chunks, a count of zero, a failed call or an exception.
		/// </summary>
		internal unsafe ElementHolder ReadParts()
		{
			SingleChunkData[] chunks = null;
			try
			{
				if (Functions.StreamGetBufferChunkData == null)
				{
					return null;
				}
				// A failed ContainsChunkData query is only logged and is not treated as fatal.
				// ReadInfo then returns the zero-initialised value unless the producer wrote into
				// it, so the check below normally returns null.
				byte containsChunks;
				ErrorCode status = ReadInfo<byte>(InfoCommand3.ContainsChunkData, out containsChunks);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 58068), StringDecoder.Decode("", 62173));
				}
				if (containsChunks == 0)
				{
					return null;
				}
				nuint count = UIntPtr.Zero;
				Globals.LogCall(StringDecoder.Decode("", 62430), new object[3] { Stream.NativeHandle, Handle, 0 });
				// Passing IntPtr.Zero makes this first call only report the number of chunk
				// entries in count.
				status = Functions.StreamGetBufferChunkData(Stream.NativeHandle, Handle, IntPtr.Zero, ref count);
				if (status != ErrorCode.None)
				{
					Globals.LogError(status, StringDecoder.Decode("", 58068), StringDecoder.Decode("", 62173));
					return null;
				}
				if (count == UIntPtr.Zero)
				{
					return null;
				}
				chunks = new SingleChunkData[(int)count];
				Globals.LogCall(StringDecoder.Decode("", 62430), new object[2] { Stream.NativeHandle, Handle });
				// The array is pinned so the producer can write SingleChunkData entries directly
				// into it. count goes in as the array length.
				fixed (SingleChunkData* pointer = chunks)
				{
					status = Functions.StreamGetBufferChunkData(Stream.NativeHandle, Handle, (IntPtr)pointer, ref count);
					if (status != ErrorCode.None)
					{
						Globals.LogError(status, StringDecoder.Decode("", 58068), StringDecoder.Decode("", 62173));
						return null;
					}
				}
				return new ElementHolder(chunks);
			}
			catch (Exception ex)
			{
				Globals.LogException(ex, StringDecoder.Decode("", 62173));
				return null;
			}
		}
		/// <summary>
		/// Shared reader for fixed-size buffer info. The size argument is sizeof(T), for example 8
		/// for ulong or 1 for byte, which tells the producer how much room the destination has. The
		/// AccessMode the producer reports through type is discarded.
		/// </summary>
		private unsafe ErrorCode ReadInfo<T>(InfoCommand3 command, out T value) where T : unmanaged
		{
			AccessMode type = AccessMode.Unknown;
			nuint size = (nuint)sizeof(T);
			// result lives on the stack and starts at default, so its address stays fixed without
			// pinning. If the call fails without writing, the caller receives zero.
			T result = default(T);
			T* pointer = &result;
			Globals.LogCall(StringDecoder.Decode("", 59479), new object[3] { Stream.NativeHandle, Handle, EnumTextExtensions.ToBufferInfoText(command) });
			ErrorCode status = Functions.StreamGetBufferInfo(Stream.NativeHandle, Handle, command, ref type, (IntPtr)pointer, ref size);
			// value is copied back whether or not the call succeeded, so callers must check the
			// returned status before trusting it.
			value = result;
			return status;
		}
		/// <summary>
		/// Same pattern as ReadInfo, but addressed to one part of a multi-part buffer. partIndex is
		/// cast to uint before the native call.
		/// </summary>
		private unsafe ErrorCode ReadPartInfo<T>(int partIndex, PartInfoCommand command, out T value) where T : unmanaged
		{
			AccessMode type = AccessMode.Unknown;
			nuint size = (nuint)sizeof(T);
			T result = default(T);
			T* pointer = &result;
			Globals.LogCall(StringDecoder.Decode("", 59395), new object[4] { Stream.NativeHandle, Handle, partIndex, EnumTextExtensions.ToBufferPartInfoText(command) });
			ErrorCode status = Functions.StreamGetBufferPartInfo(Stream.NativeHandle, Handle, (uint)partIndex, command, ref type, (IntPtr)pointer, ref size);
			value = result;
			return status;
		}
	}
}
