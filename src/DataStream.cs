using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EvvoVik
{
    public sealed class DataStream : IEventHandling, IDisposable
    {
        #region fields

        // <summary>
        // データストリームのIDを返します。
        // </summary>
        internal readonly string StreamId;

        internal readonly Device ParentDevice;

        internal GenTLEvent ActiveHandle;

        internal GenTlProducer Api;
        internal IntPtr NativeHandle;

        internal bool AcquisitionStarted;

        private const int WatchTimeout = 100;
        private const int WatchSleep = 1;

        private readonly List<Buffer> m_hangingBuffers;
        private readonly ManualResetEvent m_signalNewBufferEvent;
        private CancellationTokenSource m_cancelBufferDeliveringTask;
        private Task m_bufferDeliveringTask;
        private EventHandler<Buffer> m_newBufferEvent;
        private readonly List<Buffer> m_buffers;
        private readonly object m_SyncRoot = new object();
        #endregion fields

        #region constructor and destructor

        // <summary>
        // DataStreamクラスのインスタンスを初期化します。
        // </summary>
        // <param name="ID">ストリームID</param>
        // <param name="parent">親デバイス</param>
        // <param name="dllfuncs">DLL機能</param>
        internal DataStream(string ID, Device parent, GenTlProducer dllfuncs)
        {
            StreamId = ID;
            ParentDevice = parent;
            Api = dllfuncs;

            // Zero marks the stream as unopened, and Free checks it before any native call.
            NativeHandle = IntPtr.Zero;

            m_buffers = new List<Buffer>();

            // newBufferEvent
            m_newBufferEvent = (sender, buffer) => { };
            // This starts unsignaled, so the watcher fetches buffers and raises NewBufferEvent
            // only after SignalNewBufferEvent is set to true.
            m_signalNewBufferEvent = new ManualResetEvent(false);

            m_hangingBuffers = new List<Buffer>();

            ActiveHandle = null;

            m_bufferDeliveringTask = null;
            m_cancelBufferDeliveringTask = null;
        }

        // デストラクタ
        ~DataStream()
        {
            Dispose(false);
        }
        #endregion constructor and destructor

        #region public

        #region events
        // <summary>
        // NewBufferイベント
        // </summary>
        /// <summary>
        /// 新しい <see cref="Buffer"/> が利用可能な状態になったときにトリガーされるイベントです。
        /// </summary>
        /// <remarks>
        /// GenTLではイベントに関して以下のようにさだめられています。
        ///　e.g.)
        /// 1. イベントがトリガーされると、以降そのイベントタイプ(NEW_BUFFER_DATA以外)はその値による新しいイベントが発生することを
        /// 防ぐことになります。
        /// 2. 新しいイベントを生成するには、まずアプリケーションがそのイベントのGC_ErrorCode値を発見する必要があります。
        /// そして、下記のいずれかを行う必要があります。
        /// a)イベントをリサイクルのために返却してイベントが再度トリガーできるようにする。
        /// b)イベントを新しい値にクリアしてイベントが再度トリガーできるようにする(リサイクルに使用されたものとは異なるイベント)。
        /// </remarks>
        public event EventHandler<Buffer> NewBufferEvent
        {
            add
            {
                // m_newBufferEvent is never null. It starts as an empty delegate that Remove never
                // takes out, so OnNewBuffer can invoke it without a check.
                EventHandler<Buffer> handler = m_newBufferEvent;
                EventHandler<Buffer> tmpHandler;
                do
                {
                    tmpHandler = handler;
                    // NOTE: We add the incoming delegate to the value that was stored here
                    //       just before we were preempted.
                    EventHandler<Buffer> combinedHandler = (EventHandler<Buffer>)Delegate.Combine(tmpHandler, value);
                    handler = Interlocked.CompareExchange(ref m_newBufferEvent, combinedHandler, tmpHandler);

                    // NOTE: Check that nobody else  has modified the
                    // delegate while we attempted to do that.
                    // If so, we try again.
                } while (handler != tmpHandler);
            }
            remove
            {
                // Delegate.Remove returns the list unchanged when value was not subscribed, so the
                // exchange succeeds and nothing is removed.
                EventHandler<Buffer> handler = m_newBufferEvent;
                EventHandler<Buffer> tmpHandler;
                do
                {
                    tmpHandler = handler;
                    // NOTE: We remove the candidate delegate from the value that was stored here
                    //       just before we were preempted.
                    EventHandler<Buffer> removedHandler = (EventHandler<Buffer>)Delegate.Remove(tmpHandler, value);
                    handler = Interlocked.CompareExchange(ref m_newBufferEvent, removedHandler, tmpHandler);

                    // NOTE: Check that nobody else has modified the
                    // delegate while we attempted to do that.
                    // If so, we try again.
                } while (handler != tmpHandler);
            }
        }

        #endregion events

        #region properties

        /// <summary>
        /// The number of Buffers announced on this DataStream module.
        /// アナウンスされた <see cref="Buffer"/> の数。
        /// </summary>
        /// <remarks>
        /// GenTLでは以下のようにさだめられています。<para/>
        /// The number of Buffers currently announced on this DataStream module. This value can increase if new Buffers are announced.
        /// This value decreases when Buffer are revoked and the DataStream is closed.
        /// </remarks>
        public ulong AnnouncedBuffers
        {
            get { return Get_NumAnnouncedBuffers(); }
        }

        /// <summary>
        /// The number of currently queued input buffers containing new data that have not yet been retrieved by a call to DSGetBufferID.
        /// Same as "number of buffers in the input pool and with new data"
        /// 新しいデータを含む入力とマークされ、まだ <c>DSGetBufferID</c> 関数(<see cref="GetFilledBuffer"/>)の呼び出しで返されていない <see cref="Buffer"/> の数。<para/>
        /// "入力プールと新しいデータを持つ <see cref="Buffer"/> の数" と同じ。
        /// </summary>
        public ulong AwaitingDeliveryBuffers
        {
            get { return Get_NumAwaitDeliveryBuffers(); }
        }

        /// <summary>
        /// Buffers on this stream.
        /// このストリームで管理されている <see cref="Buffer"/> の一覧。
        /// </summary>
        public List<Buffer> Buffers
        {
            // This returns the live list, not a copy. Adding or removing entries changes which
            // handles GetFilledBuffer can match.
            get { return m_buffers; }
        }

        /// <summary>
        /// true if the buffers will have a payload size defined when announced, otherwise false.
        /// Buffer アナウンス時にペイロードサイズが定義されていれば true、そうでなければ false。
        /// </summary>
        public bool DefinesPayloadSize
        {
            get { return Get_DefinesPayloadSize(); }
        }

        /// <summary>
        /// The number of buffers that have been filled and held in the output queue.
        /// 満杯になり出力待ち行列に保持されているバッファの数。
        /// </summary>
        public ulong DeliveredBuffers
        {
            get { return Get_NumDeliveredBuffers(); }
        }

        private FeatureMap _FeatureMap;
        // <summary>
        // FeatureMap
        // </summary>
        // NOTE: Set は内部処理以外では使用不可。
        /// <summary>
        /// Gets the feature map of this instance.
        /// このデータストリームの <see cref="FeatureMap"/> の取得。
        /// </summary>
        public FeatureMap FeatureMap
        {
            get { return _FeatureMap; }
            private set { _FeatureMap = value; }
        }

        // <summary>
        // データストリームのIDを返します。
        // </summary>
        public string ID
        {
            get { return StreamId; }
        }

        /// <summary>
        /// Whether this data stream is acquiring currently.
        /// このデータストリームが現在アクワイアリング状態かどうかの取得。
        /// </summary>
        public bool IsGrabbing
        {
            get { return Get_IsGrabbing(); }
        }

        private bool _IsOpen;

        /// <summary>
        /// Returns a value indicating whether this <see cref="DataStream"/> is open now.
        /// この DataStream が現在オープン状態かどうかを作業する値の返却。
        /// </summary>
        public bool IsOpen
        {
            get { return _IsOpen; }
            private set { _IsOpen = value; }
        }

        /// <summary>
        /// The total number of frames lost since the streaming data as acquired.
        /// データ取得が始まってから失われたフレームの総数。
        /// </summary>
        public ulong LostFrames
        {
            get { return Get_NumLostFrames(); }
        }

        /// <summary>
        /// The minimum number of announced buffers needed by the DataStream.
        /// DataStream swがが必要とするアナウンスされたバッファの最小数。
        /// </summary>
        public ulong MinimumBufferCount
        {
            get { return Get_minBufferCount(); }
        }

        /// <summary>
        /// Device which uses this data stream module.
        /// このデータストリームを使用しているDevice。
        /// </summary>
        public Device Parent
        {
            get { return ParentDevice; }
        }

        /// <summary>
        /// Returns the common payload size(in bytes) for all of the announced buffers.
        /// アナウンスしたバッファ全体に共通のペイロードサイズ(バイト単位)を返却。
        /// </summary>
        public ulong PayloadSize
        {
            get { return Get_payloadSize(); }
        }

        /// <summary>
        /// The number of buffers in the input pool that are not marked as containing new data.
        /// 新しいデータを含むものとマークされていない入力プール内のバッファの数。
        /// </summary>
        public ulong QueuedBuffers
        {
            get { return Get_NumQueuedBuffers(); }
        }

        /// <summary>
        /// Whether or not NewBufferEvent is signaled.
        /// </summary>
        /// <remarks>
        /// SignalNewBufferEvent が false の設定の間、NewBufferEvent は通知されない。
        /// </remarks>
        public bool SignalNewBufferEvent
        {
            // WaitOne(0) tests the state without blocking. While the event is reset, the watcher
            // spins on 100 ms WaitAny timeouts and fetches nothing.
            get { return m_signalNewBufferEvent.WaitOne(0); }
            set
            {
                if (value)
                {
                    m_signalNewBufferEvent.Set();
                }
                else
                {
                    m_signalNewBufferEvent.Reset();
                }
            }
        }

        /// <summary>
        /// The number of frames that have been started by the camera.
        /// カメラによって開始されたフレームの数。
        /// </summary>
        public ulong StartedFrames
        {
            get { return Get_NumStartedFrames(); }
        }

        /// <summary>
        /// This DataStream's type.
        /// この DataStream のタイプ。
        /// </summary>
        public string Type
        {
            get { return Get_TLType(); }
        }

        #endregion properties

        /// <summary>
        /// Terminates/closes this data stream module.
        /// このデータストリームを終了/閉じる。
        /// </summary>
        public bool Close()
        {
            // Closing a stream that is not open succeeds without touching events or native state.
            if (!IsOpen) return true;
            // This stops the watcher task before Free revokes the buffers it could be fetching.
            DeRegisterEvents();
            bool f = Free();
            // IsOpen is cleared even when Free fails. Free has already zeroed the handle, so a
            // later call would have nothing to close.
            IsOpen = false;
            return f;
        }

        /// <summary>
        /// Creates a Buffer.
        /// </summary>
        public Buffer CreateBuffer(uint payloadSize)
        {
            return Allocate_Buffer(payloadSize);
        }

        /// <summary>
        /// DeRegisters all previously registered events.
        /// 前に登録されたすべてのイベントを DeRegister する。
        /// </summary>
        /// <exception cref="ArgumentException">ID のイベントはまだ登録されていません。</exception>
        public void DeRegisterEvents()
        {
            // The watcher is stopped while ActiveHandle is still set, so StopWatcher can free it.
            // The field is cleared only after unregistering.
            if (null != ActiveHandle)
            {
                StopWatcher();
            }
            EventManager.UnregisterDataStream(this);
            ActiveHandle = null;
        }

        /// <summary>
        /// Discards all buffers in the input and output queue. The Buffer and the internal queue administration remain unharmed.
        /// input および output キュー内のすべてのバッファを破棄する。 Buffer およびの内部待ち行列管理は損なわれないま。
        /// </summary>
        public void DiscardAllBuffers()
        {
            DiscardBuffers(Mode.Sync);
        }

        /// <summary>
        /// Discards all buffers in the Output Queue. The Buffer and the internal queue administration remain unharmed.
        /// Output キュー内のすべてのバッファを破棄する。バッファーと内部キューの管理はそのまま残される。
        /// </summary>
        public void DiscardOutputBuffers()
        {
            DiscardBuffers(Mode.Read);
        }

        /// <summary>
        /// See <see cref="Dispose()"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Flushes all buffers between the input and output queue, depending on the current queue content(regardless of new data or not).
        /// </summary>
        /// <remarks>入力、出力キューのバッファの格納状態にかかわらず、バッファをInputキューにフラッシュする。</remarks>
        public void FlushAllToInputQueue()
        {
            DiscardBuffers(Mode.Write);
        }

        /// <summary>
        /// Flushes all buffers from the current input queue into the output queue.
        /// </summary>
        /// <remarks>全てのバッファを Input キューから Output キュー に フラッシュする。</remarks>
        public void FlushInputToOutputQueue()
        {
            DiscardBuffers(Mode.None);
        }

        /// <summary>
        /// Flushes the Output Queue to make new data available in subsequent calls to <see cref="GetFilledBuffer(int)"/>.
        /// Output キューをフラッシュして、<see cref="GetFilledBuffer(int)"/> への後続の呼び出しで新しいデータを使用できるようにします。
        /// </summary>
        public void FlushOutput()
        {
            ActiveHandle?.Close();
        }

        /// <summary>
        /// Flushes all buffers that were added to the Input pool but are not queued.
        /// I.e.flushes all buffers except those in the Input pool and already with new data.
        /// Input プールに追加されましたが、キューイングされていないすべてのバッファーをフラッシュします。
        /// つまり、Input プール内にあるものを除いて、すべてをフラッシュし、すでに新しいデータを持っています。
        /// </summary>
        public void FlushUnqueuedToInputQueue()
        {
            DiscardBuffers(Mode.Append);
        }

        /// <summary>
        /// Get a Buffer from the Buffer Output-Queue.
        /// Output キュー から <see cref="Buffer"/> を一つ取得します。
        /// </summary>
        /// <param name="timeout">
        /// Timeout length in milliseconds.
        /// ミリ秒単位のタイムアウト長。
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para>
        /// timeout が負の値の場合。
        /// </para>
        /// </exception>
        public Buffer GetFilledBuffer(int timeout)
        {
            // A zero timeout is allowed. Negatives are rejected before the cast to ulong, where -1
            // would become 18446744073709551615.
            if (timeout < 0) throw new ArgumentOutOfRangeException(nameof(timeout));
            // ActiveHandle is read once, so a concurrent DeRegisterEvents clearing it cannot null
            // it between the check and the fetch. Without registered events there is nothing to
            // wait on, and null is returned.
            GenTLEvent handle = ActiveHandle;
            if (handle == null) return null;

            Buffer buffer = GetFilledBufferAndReturnToSender(handle, (ulong)timeout);
            if (buffer == null) return null;

            // The match is by reference against Buffers. A buffer removed from the list after the
            // fetch ends in the exception below.
            foreach (Buffer b in Buffers)
            {
                if (b == buffer)
                {
                    return b;
                }
            }
            throw new InvalidOperationException("Unexpected buffer returned from dataStream.GetFilledBuffer()!");
        }

        /// <summary>
        /// Opens this data stream module and (optionally) applies XML transformations.
        /// </summary>
        /// <param name="errorCode">The error code of the opening operation.</param>
        /// <returns>
        /// A value indicating whether this <see cref="DataStream"/> has been opened successfully.
        /// </returns>
        [Obsolete("xmlTransformation is not supported.")]
        public bool Open(out ErrorCodeInfo errorCode, Func<string, string> xmlTransformation=null)
        {
            return Open(out errorCode);
        }

        /// <summary>
        /// Opens this data stream module.
        /// </summary>
        /// <param name="errorCode">The error code of the opening operation.</param>
        /// <returns>
        /// A value indicating whether this <see cref="DataStream"/> has been opened successfully.
        /// </returns>
        public bool Open(out ErrorCodeInfo errorCode)
        {
            ErrorCode er;
            bool b = Alloc(out er);
            errorCode = (ErrorCodeInfo)er;
            // IsOpen changes only on success, while errorCode is set on every path.
            if (b)
            {
                IsOpen = true;
            }
            return b;
        }

        /// <summary>
        /// Register a new custom event.
        /// 新しいカスタムイベントを登録します。
        /// </summary>
        /// <param name="ID">イベントの ID<para/>ID must be specified from value that is greater than or equal to EVENTID_OFFSET_USER_EVENT.</param>
        /// <param name="executionMethod"><c>stream</c> と <c>eventData</c> を引数にとり、イベントが発生した時に実行される処理を指定します。</param>
        /// <exception cref="ArgumentException"> ID に指定したイベントターゲット値は、他の既登録のイベントで使用されています。</exception>
        public void RegisterCustomEvent(int ID, Action<object, object> executionMethod)
        {
            EventManager.SubscribeDataStream(ID, this, executionMethod);
        }

        /// <summary>
        /// Registers a function to be run when a new buffer is filled.
        /// 新しいバッファーが満たされたときに実行する関数を登録します。
        /// </summary>
        /// <exception cref="ArgumentException">The event NEW_BUFFER_DATA has already been registered.</exception>
        public void RegisterEvents()
        {
            EventManager.AttachDataStream(this); // Register the Parent Interface and this data stream

            // ActiveHandle must be set before the watcher starts, because GetFilledBuffer returns
            // null while it is null.
            ActiveHandle = EventManager.SubscribeDataStream(1, this, null);

            StartWatcher();
        }

        /// <summary>
        /// Revokes all buffers announced to this DataStream by calling on Device.Close() and Buffer.Dispose().
        /// Device.Close() および Buffer.Dispose() を呼び出すことにより、このデータ ストリームにアナウンスされたすべてのバッファを取り消します。
        /// </summary>
        public void RemoveAllBuffers()
        {
            // With the stream closed, buffers are only disposed and dropped, with no native
            // revoke.
            if (!IsOpen)
            {
                foreach (Buffer buffer in Buffers)
                {
                    buffer.Dispose();
                }

                Buffers.Clear();
                return;
            }

            // This empties the input and output queues before any buffer is revoked.
            DiscardAllBuffers();

            // This walks backwards because RevokeBuffer removes each entry from Buffers. A forward
            // index would skip every other buffer.
            for (int i = Buffers.Count - 1; i >= 0; i--)
            {
                RevokeBuffer(Buffers[i]);
            }
            // Buffers whose revoke failed, now or earlier, get one more attempt.
            RetryRevokeHangingBuffers();
        }

        /// <summary>
        /// Revokes a previously announced Buffer from the DataStream module.
        /// Buffer.Dispose() もこのメソッドを内部的に呼び出す。
        /// </summary>
        /// <param name="buffer">The buffer to revoke.</param>
        public void RevokeBuffer(Buffer buffer)
        {
            // On a closed stream, only a buffer found in Buffers is disposed, so revoking an
            // unknown or already removed buffer does nothing.
            if (!IsOpen)
            {
                if (Buffers.Remove(buffer))
                {
                    buffer.Dispose();
                }
                return;
            }

            // The buffer leaves Buffers whatever the native result. A failed revoke parks it in
            // m_hangingBuffers, which is retried after a successful StopAcquisition and in
            // RemoveAllBuffers.
            Buffers.Remove(buffer);
            if (!RevokeBufferBuffer(buffer))
            {
                m_hangingBuffers.Add(buffer);
            }
        }

        /// <summary>
        /// Starts the acquisition engine (i.e. starts grabbing).
        /// 取得エンジンを開始します (つまり、グラビング処理を開始します)。
        /// </summary>
        public bool StartAcquisition()
        {
            // This returns true with no native call when the stream is closed or acquisition
            // already runs. Only a successful StartAcq sets AcquisitionStarted.
            if (!IsOpen)
            {
                return true;
            }

            if (AcquisitionStarted)
            {
                return true;
            }

            return StartAcq();
        }

        /// <summary>
        /// Stops the acquisition engine (i.e. stops grabbing).
        /// 取得エンジンを停止します (つまり、グラビング処理を停止します)。
        /// </summary>
        public bool StopAcquisition()
        {
            if (!AcquisitionStarted) return true;

            bool b = StopAcq();
            // Hanging buffers are retried only after a successful stop.
            if (b)
            {
                RetryRevokeHangingBuffers();
            }
            return b;
        }
        #endregion public

        #region internal

        internal void ExecuteCustomEvent(object called, object data)
        {
            // Only a string sender with byte[] data is forwarded to the feature map; anything else
            // is ignored.
            string message = called as string;
            if (message != null)
            {
                var fMessage = data as byte[];
                if (fMessage != null)
                {
                    FeatureMap.DeliverMessage(message, fMessage);
                }
            }
        }
        #endregion internal

        #region private

        #region wrapper

        // Get_NumAnnouncedBuffers
        // <summary>
        // The number of Buffers currently announced on this DataStream module.
        // </summary>
        private ulong Get_NumAnnouncedBuffers()
        {
            // Every failure, reported or thrown, yields 0, so a zero cannot be told apart from a
            // failed query. The getters below follow the same pattern.
            try
            {
                ErrorCode ret = GetInfoValue(InfoCommand.DS_INFO_NUM_ANNOUNCED_BUFFERS, out nuint dwMinNumBuffers);
                if (ret != ErrorCode.None)
                {
                    Globals.LogError(ret, "Get_NumAnnouncedBuffers", "failed!");
                    return 0;
                }

                Globals.LogMessage("AnnouncedBuffers = " + dwMinNumBuffers);
                return dwMinNumBuffers;
            }
            catch (Exception ex)
            {
                Globals.LogException(ex, "Get_NumAnnouncedBuffers");
                return 0;
            }
        }

        // Get_NumAwaitDeliveryBuffers
        // <summary>
        // The number of currently queued input buffers containing new data that have
        // not yet been retrieved by a call to DSGetBufferID.
        // Same as "number of buffers in the input pool and with new data"
        // </summary>
        private ulong Get_NumAwaitDeliveryBuffers()
        {
            try
            {
                ErrorCode ret = GetInfoValue(InfoCommand.DS_INFO_NUM_AWAIT_DELIVERY_BUFFERS, out nuint dwMinNumBuffers);
                if (ret != ErrorCode.None)
                {
                    Globals.LogError(ret, "Get_NumAwaitDeliveryBuffers", "failed!");
                    return 0;
                }

                Globals.LogMessage("AwaitingDeliveryBuffers = " + dwMinNumBuffers);
                return dwMinNumBuffers;
            }
            catch (Exception ex)
            {
                Globals.LogException(ex, "Get_NumAwaitDeliveryBuffers");
                return 0;
            }
        }

        // Get_DefinesPayloadSize
        // <summary>
        // If true, the buffers will have a payload size defined when announced.
        // If false, it will have to be specified for each buffer.
        // </summary>
        private bool Get_DefinesPayloadSize()
        {
            try
            {
                // A nonzero byte means true; a failed query reads as false.
                ErrorCode ret = GetInfoValue(InfoCommand.DS_INFO_DEFINES_PAYLOADSIZE, out byte defines_payloadsize);
                if (ret != ErrorCode.None)
                {
                    Globals.LogError(ret, "Get_DefinesPayloadSize", "failed!");
                    return false;
                }

                Globals.LogMessage("DefinesPayloadSize = " + defines_payloadsize);
                return (defines_payloadsize != 0);
            }
            catch (Exception ex)
            {
                Globals.LogException(ex, "Get_DefinesPayloadSize");
                return false;
            }
        }

        // Get_NumDeliveredBuffers
        // <summary>
        // The number of buffers that have been filled and returned to the Output pool.
        // </summary>
        private ulong Get_NumDeliveredBuffers()
        {
            try
            {
                ErrorCode ret = GetInfoValue(InfoCommand.DS_INFO_NUM_DELIVERED_BUFFERS, out ulong num_delivered_buffers);
                if (ret != ErrorCode.None)
                {
                    Globals.LogError(ret, "Get_NumDeliveredBuffers", "failed!");
                    return 0;
                }

                Globals.LogMessage("DeliveredBuffers = " + num_delivered_buffers);
                return num_delivered_buffers;
            }
            catch (Exception ex)
            {
                Globals.LogException(ex, "Get_NumDeliveredBuffers");
                return 0;
            }
        }

        // Get_IsGrabbing
        // <summary>
        // Indicates whether this data stream is acquiring.
        // </summary>
        private bool Get_IsGrabbing()
        {
            try
            {
                ErrorCode ret = GetInfoValue(InfoCommand.DS_INFO_IS_GRABBING, out byte is_grabbing);
                if (ret != ErrorCode.None)
                {
                    Globals.LogError(ret, "Get_IsGrabbing", "failed!");
                    return false;
                }

                Globals.LogMessage("IsGrabbing = " + is_grabbing);
                return (is_grabbing != 0);
            }
            catch (Exception ex)
            {
                Globals.LogException(ex, "Get_IsGrabbing");
                return false;
            }
        }

        // Get_NumLostFrames
        // <summary>
        // The total number of frames lost since the data stream was asked to start acquiring.
        // </summary>
        private ulong Get_NumLostFrames()
        {
            try
            {
                ErrorCode ret = GetInfoValue(InfoCommand.DS_INFO_NUM_LOST_FRAMES, out ulong num_lost_frames);
                if (ret != ErrorCode.None)
                {
                    Globals.LogError(ret, "Get_NumLostFrames", "failed!");
                    return 0;
                }

                Globals.LogMessage("LostFrames = " + num_lost_frames);
                return num_lost_frames;
            }
            catch (Exception ex)
            {
                Globals.LogException(ex, "Get_NumLostFrames");
                return 0;
            }
        }

        // Get_NumQueuedBuffers
        // <summary>
        // The number of buffers that have been registered through DSQueueBuffer.
        // </summary>
        private ulong Get_NumQueuedBuffers()
        {
            try
            {
                ErrorCode ret = GetInfoValue(InfoCommand.DS_INFO_NUM_QUEUED_BUFFERS, out nuint num_queued_buffers);
                if (ret != ErrorCode.None)
                {
                    Globals.LogError(ret, "Get_NumQueuedBuffers", "failed!");
                    return 0;
                }

                Globals.LogMessage("QueuedBuffers = " + num_queued_buffers);
                return num_queued_buffers;
            }
            catch (Exception ex)
            {
                Globals.LogException(ex, "Get_NumQueuedBuffers");
                return 0;
            }
        }

        // Get_NumStartedFrames
        // <summary>
        // The number of frames that have been started by the camera.
        // </summary>
        private ulong Get_NumStartedFrames()
        {
            try
            {
                ErrorCode ret = GetInfoValue(InfoCommand.DS_INFO_NUM_STARTED_FRAMES, out ulong num_started_frames);
                if (ret != ErrorCode.None)
                {
                    Globals.LogError(ret, "Get_NumStartedFrames", "failed!");
                    return 0;
                }

                Globals.LogMessage("StartedFrames = " + num_started_frames);
                return num_started_frames;
            }
            catch (Exception ex)
            {
                Globals.LogException(ex, "Get_NumStartedFrames");
                return 0;
            }
        }

        // Get_TLType
        // <summary>
        // Returns the TLType of this datastream.
        // </summary>
        private string Get_TLType()
        {
            try
            {
                ErrorCode ret = GetInfoString(InfoCommand.DS_INFO_TLTYPE, out string dsTLType);
                if (ret != ErrorCode.None)
                {
                    Globals.LogError(ret, "Get_TLType", "failed!");
                    return String.Empty;
                }

                Globals.LogMessage("TLType = " + dsTLType);
                return dsTLType;
            }
            catch (Exception ex)
            {
                Globals.LogException(ex, "Get_TLType");
                return String.Empty;
            }
        }

        // Get_minBufferCount
        // <summary>
        // The minimum number of announced buffers needed by the data stream engine
        // to start delivering data.
        // </summary>
        private ulong Get_minBufferCount()
        {
            try
            {
                ErrorCode ret = GetInfoValue(InfoCommand.DS_INFO_BUFFER_COUNT_MIN, out nuint buffer_count_min);
                if (ret != ErrorCode.None)
                {
                    Globals.LogError(ret, "Get_minBufferCount", "failed!");
                    return 0;
                }

                Globals.LogMessage("MinimumBufferCount = " + buffer_count_min);
                return buffer_count_min;
            }
            catch (Exception ex)
            {
                Globals.LogException(ex, "Get_minBufferCount");
                return 0;
            }
        }

        // Get_payloadSize
        // <summary>
        // Returns the common payload size for all of the announced buffers
        // </summary>
        private ulong Get_payloadSize()
        {
            try
            {
                ErrorCode ret = GetInfoValue(InfoCommand.DS_INFO_DEFINED_PAYLOADSIZE, out nuint dwPayloadSize);
                if (ret != ErrorCode.None)
                {
                    Globals.LogError(ret, "Get_payloadSize", "failed!");
                    return 0;
                }

                Globals.LogMessage("PayloadSize = " + dwPayloadSize);
                return dwPayloadSize;
            }
            catch (Exception ex)
            {
                Globals.LogException(ex, "Get_payloadSize");
                return 0;
            }
        }
        #endregion wrapper

        #region helper

        private void Dispose(bool disposing)
        {
            // Only the explicit Dispose path closes the stream. The finalizer path does nothing,
            // so Close never runs on the finalizer thread.
            if (disposing)
            {
                Close();
                m_signalNewBufferEvent.Dispose();
                m_cancelBufferDeliveringTask?.Dispose();
                // Api is cleared last because Close above still needs it for the native calls.
                Api = null;
            }
        }

        // DiscardBuffers
        private bool DiscardBuffers(Mode opt)
        {
            try
            {
                // Every buffer loses its handlers before the flush, whatever the mode.
                for (int i = 0; i < Buffers.Count; i++)
                {
                    Buffers[i].DetachAllHandlers();
                }

                Globals.LogCall("DSFlushQueue", NativeHandle, EnumTextExtensions.ToAcqQueueText(opt));
                // The Mode value picks the flush kind. The public wrappers ignore the returned
                // bool, so failures show only in the log.
                ErrorCode ret = Api.StreamFlushQueue(NativeHandle, opt);
                if (ret != ErrorCode.None)
                {
                    Globals.LogError(ret, "DiscardBuffers", "DiscardBuffers_" + EnumTextExtensions.ToAcqQueueText(opt));
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Globals.LogException(ex, "DiscardBuffers_" + EnumTextExtensions.ToAcqQueueText(opt));
                return false;
            }
        }

        // Allocate_Buffer
        private Buffer Allocate_Buffer(uint payloadSize)
        {
            try
            {
                // A zero size is rejected before any native call. Null is returned, as on every
                // failure.
                if (payloadSize == 0)
                {
                    return null;
                }

                nuint size = (nuint)payloadSize;
                IntPtr hBuffer = IntPtr.Zero;
                Globals.LogCall("DSAnnounceBuffer", NativeHandle, payloadSize, 0);
                // IntPtr.Zero is passed as the private data. The new buffer must join Buffers,
                // since fetched handles are matched only against that list.
                ErrorCode ret = Api.StreamAllocAndAnnounceBuffer(NativeHandle, size, IntPtr.Zero, ref hBuffer);
                if (ret != ErrorCode.None)
                {
                    Globals.LogError(ret, "Allocate_Buffer", "failed!");
                    return null;
                }

                Globals.LogMessage(String.Format("DSAnnounceBuffer(O) - Result is {0}", hBuffer));

                var newBuffer = new Buffer(hBuffer, this, Api);
                Buffers.Add(newBuffer);
                return newBuffer;
            }
            catch (Exception ex)
            {
                Globals.LogException(ex, "Allocate_Buffer");
                return null;
            }
        }

        // Free
        // DSClose
        private bool Free()
        {
            try
            {
                // A zero handle means the stream was never opened or is already closed; the method
                // then just returns true.
                if (IntPtr.Zero != NativeHandle)
                {
                    // IsOpen is still true here, so RemoveAllBuffers takes the native revoke path.
                    // The order is: stop acquisition, revoke buffers while the handle is valid,
                    // dispose the feature map, then close the stream.
                    StopAcquisition();
                    // RELEASE AND DISCARD ANY RESOURCES
                    RemoveAllBuffers();
                    FeatureMap?.Dispose();

                    // Closes the specified data stream and invalidates its handle.
                    // Any resources in use by the data stream are freed and the underlying transport layer object is garbage-collected if no other modules refer to it.
                    Globals.LogCall("DSClose", NativeHandle);
                    ErrorCode ret = Api.StreamClose(NativeHandle);
                    if (ret != ErrorCode.None)
                    {
                        Globals.LogError(ret, "!DSClose", "failed!");
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Globals.LogException(ex, "DSClose");
                return false;
            }
            finally
            {
                // This runs on every path. After a failed or throwing close the handle is dropped,
                // and Close will not reach DSClose for it again.
                NativeHandle = IntPtr.Zero;
                FeatureMap = null;
            }
        }

        // DSOpen
        private bool Alloc(out ErrorCode errInfo)
        {
            // The default is Error, so an exception before the native call still reports a
            // failure.
            errInfo = ErrorCode.Error;
            try
            {
                IntPtr dshDSTemp = IntPtr.Zero; // データストリームモジュールへのハンドル。 関数は、失敗した場合はヌルハンドルを返します。
                Globals.LogCall("DSOpen", StreamId);
                errInfo = Api.DeviceOpenDataStream(ParentDevice.Handle, StreamId, ref dshDSTemp);
                if (errInfo != ErrorCode.None)
                {
                    Globals.LogError(errInfo, "DSOpen", "failed!");
                    return false;
                }

                Globals.LogMessage(String.Format("DSOpen(O) - Result m_ID:{0}, m_hDS: {1}", StreamId, dshDSTemp));
                // The handle is stored before the NodeMap is built from it.
                NativeHandle = dshDSTemp;

                var dsmap_def = new NodeMap(NativeHandle, Api);
                // An empty map is only logged; the FeatureMap is still created and the open
                // succeeds.
                if (0 == dsmap_def?.Constants.Count)
                {
                    Globals.LogMessage(String.Format(Properties.Resources.WarnNoFeatureMapFound, "DataStreamName"));
                }

                FeatureMap = new FeatureMap(dsmap_def);

                errInfo = ErrorCode.None;
                return true;
            }
            catch (Exception ex)
            {
                errInfo = ErrorCode.Error;
                Globals.LogException(ex, "DSOpen");
                return false;
            }
        }

        // Parcticaly used only internally after Revoking
        private void RetryRevokeHangingBuffers()
        {
            // This goes backwards so RemoveAt keeps the remaining indices valid. Buffers that fail
            // again stay for the next attempt.
            for (int i = m_hangingBuffers.Count - 1; i >= 0; i--)
            {
                if (RevokeBufferBuffer(m_hangingBuffers[i]))
                {
                    m_hangingBuffers.RemoveAt(i);
                }
            }
        }

        // RevokeBufferBuffer
        // <summary>
        // Cancels an announcement of a Buffer.
        // Buffer.Dispose() internally calls this method.
        // </summary>
        // <param name="buffer">The buffer to revoke.</param>
        private bool RevokeBufferBuffer(Buffer buffer)
        {
            try
            {
                // Handlers are detached before the native revoke, so they are gone even if it
                // fails. The buffer is disposed only when the revoke succeeds.
                buffer.DetachAllHandlers();
                IntPtr bufferPrivate = IntPtr.Zero;
                IntPtr hBuffer = IntPtr.Zero;
                Globals.LogCall("DSRevokeBuffer", NativeHandle, buffer.Handle);
                ErrorCode ret = Api.StreamRevokeBuffer(NativeHandle, buffer.Handle, ref bufferPrivate, ref hBuffer);

                if (ret != ErrorCode.None)
                {
                    Globals.LogError(ret, "DSRevokeBuffer", String.Format("failed: {0}!", buffer.Handle));
                    return false;
                }

                Globals.LogMessage(String.Format("DSRevokeBuffer(O) - zuvor Revoked: {0}", buffer.Handle));
                buffer.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                Globals.LogException(ex, "DSRevokeBuffer");
                return false;
            }
        }

        // StartAcq
        // DSStartAcquisition
        private bool StartAcq()
        {
            try
            {
                Globals.LogCall("DSStartAcquisition", NativeHandle, "ACQ_START_FLAGS_DEFAULT", ulong.MaxValue);
                // ulong.MaxValue as the frame count is the GenTL value for acquiring without a
                // frame limit.
                ErrorCode ret = Api.StreamStartAcquisition(NativeHandle, AcqStartFlags.None, ulong.MaxValue);
                if (ret != ErrorCode.None)
                {
                    Globals.LogError(ret, "DSStartAcquisition", "failed!");
                    return false;
                }

                AcquisitionStarted = true;
                return true;
            }
            catch (Exception ex)
            {
                Globals.LogException(ex, "DSStartAcquisition");
                return false;
            }
        }

        // StopAcq
        // DSStopAcquisition
        private bool StopAcq()
        {
            try
            {
                Globals.LogCall("DSStopAcquisition", NativeHandle, "ACQ_STOP_FLAGS_DEFAULT");
                AcquisitionStarted = false;
                ErrorCode ret = Api.StreamStopAcquisition(NativeHandle, AcqStopFlags.None);
                if (ret != ErrorCode.None)
                {
                    Globals.LogError(ret, "DSStopAcquisition", "failed!");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Globals.LogException(ex, "DSStopAcquisition");
                return false;
            }
        }

        /// <summary>
        /// BufferのイベントメソッドのS.M.です。
        /// </summary>
        /// <param name="sender">バッファを待機するイベントハンドル。</param>
        /// <param name="timeout">
        /// ミリ秒単位のタイムアウト長。
        /// </param>
        private Buffer GetFilledBufferAndReturnToSender(GenTLEvent sender, ulong timeout)
        {
            try
            {
                // A zero handle is treated as no buffer received.
                IntPtr hBuffer = sender.Allocate(timeout); // DSGetBufferID

                // Something received. Find the matching buffer and return it.
                while (true)
                {
                    // The loop body runs at most once, because every path returns or breaks.
                    if (hBuffer == IntPtr.Zero)
                    { // Breaks out of the while loop if hBuffer contains no pointer.
                        break;
                    }

                    // The match is by native handle. A handle not found among Buffers is logged
                    // and yields null.
                    foreach (Buffer b in Buffers)
                    {
                        if (b.Handle == hBuffer)
                        { // if the memaddress of a iterated buffer is correct return the buffer
                            return b;
                        }
                    }

                    Globals.LogMessage(String.Format(Properties.Resources.InvalidBuffer, hBuffer, "GetFilledBuffer"));
                    break;
                }
                return null;
            }
            catch (Exception ex)
            {
                Globals.LogException(ex, "GetFilledBuffer");
                return null;
            }
        }

        /// <summary>
        /// 情報の値の取得
        /// </summary>
        // GetMethod
        private unsafe ErrorCode GetInfoValue<T>(InfoCommand infoCmd, out T information) where T : unmanaged
        {
            AccessMode datatype = AccessMode.INFO_DATATYPE_UNKNOWN;
            // size starts as the byte width of T, e.g. 8 for ulong, and tells the producer how
            // much room data has. T must match the width the producer writes for infoCmd.
            nuint size = (nuint)sizeof(T);
            T value = default(T);
            T* data = &value;

            Globals.LogCall(Properties.Resources.CallDSGetInfo, NativeHandle, EnumTextExtensions.ToStreamInfoText(infoCmd));
            ErrorCode ret = Api.StreamGetInfo(NativeHandle, infoCmd, ref datatype, (IntPtr)data, ref size);
            // The value is copied out even on failure; callers check ret before using it.
            information = value;
            return ret;
        }

        /// <summary>
        /// 情報の取得時の文字の取得と検査
        /// </summary>
        private ErrorCode GetInfoString(InfoCommand cmd, out string str)
        {
            // str stays empty on any failure.
            str = string.Empty;

            AccessMode datatype = AccessMode.INFO_DATATYPE_UNKNOWN;
            nuint size = 0;

            Globals.LogCall(Properties.Resources.CallDSGetInfo, NativeHandle, EnumTextExtensions.ToStreamInfoText(cmd), 0);
            // The first call passes a null pointer and only reports the required size in bytes.
            // The second call fills a buffer of exactly that size.
            ErrorCode ret = Api.StreamGetInfo(NativeHandle, cmd, ref datatype, IntPtr.Zero, ref size);
            if (ret != ErrorCode.None)
            {
                return ret;
            }

            using (var alloc = new NativeBuffer(size))
            {
                Globals.LogCall(Properties.Resources.CallDSGetInfo, NativeHandle, EnumTextExtensions.ToStreamInfoText(cmd));
                ret = Api.StreamGetInfo(NativeHandle, cmd, ref datatype, alloc.Pointer, ref size);
                if (ret != ErrorCode.None)
                {
                    return ret;
                }

                str = Api.ReadAnsiString(alloc.Pointer);
                return ret;
            }
        }

        #region event handling

        // Task-Methods ...

        // <summary>
        // task_StopEventTimer
        // </summary>
        private void StopWatcher()
        {
            Task bufferDeliveringTask;
            CancellationTokenSource cancelBufferDeliveringTask;
            GenTLEvent eventHandle;

            // The task, its token source and the event handle are captured under the lock and the
            // task field is cleared. After this, StartWatcher sees no task and creates a fresh
            // one.
            lock (m_SyncRoot)
            {
                bufferDeliveringTask = m_bufferDeliveringTask;
                cancelBufferDeliveringTask = m_cancelBufferDeliveringTask;
                eventHandle = ActiveHandle;
                m_bufferDeliveringTask = null;
            }

            if (bufferDeliveringTask != null)
            {
                cancelBufferDeliveringTask.Cancel();

                // The watcher can be inside GetFilledBuffer only while the signal is set.
                // Otherwise it waits in WaitAny, which the cancelled token already wakes. So
                // eventHandle is freed only in that case, before the Wait below.
                if (eventHandle != null && SignalNewBufferEvent)
                {
                    eventHandle.Free();
                }

                // This blocks until the watcher loop returns. The loop checks the token after each
                // wait of at most WatchTimeout ms.
                bufferDeliveringTask.Wait();
            }
        }

        // AsyncCallback
        private void OnNewBuffer(Buffer buffer)
        {

            // Raise event.
            m_newBufferEvent(this, buffer);

        }

        // Task-Methods ...

        // <summary>
        // task_DeliverBuffers
        // </summary>
        private void WatchForNewBuffer(CancellationToken token)
        {
            // WaitAny returns the lowest signaled index, so cancellation at index 0 wins over a
            // set signal at index 1.
            WaitHandle[] events = new WaitHandle[] {
                token.WaitHandle,
                m_signalNewBufferEvent
            };

            while (!token.IsCancellationRequested)
            {
                // Index 1 means SignalNewBufferEvent is set. Because it is a ManualResetEvent it
                // stays set, so every pass fetches one buffer until it is reset.
                // WaitHandle.WaitTimeout after 100 ms only re-checks the token.
                int context = WaitHandle.WaitAny(events, WatchTimeout);
                if (context == 0)
                {
                    return;
                }

                if (context != 1)
                {
                    continue;
                }

                // Exceptions from a fetch, including those GetFilledBuffer throws, are logged and
                // the loop carries on.
                try
                {
                    Buffer buffer = GetFilledBuffer(WatchTimeout);
                    if (buffer != null)
                    {
                        // Handlers run on the watcher task's thread, not on the thread that
                        // registered them.
                        OnNewBuffer(buffer);
                    }
                }
                catch (Exception ex)
                {
                    Globals.LogMessage(Properties.Resources.GetFilledBufferFailed + ex.Message);
                }

                // To allow deregestring of events we have to sleep here.
                Thread.Sleep(WatchSleep);
            }
        }

        private void ExecuteAcquisitionMain()
        {
            // This reads the source field when the task runs; it was assigned under the lock
            // before Start.
            WatchForNewBuffer(m_cancelBufferDeliveringTask.Token);
        }

        // <summary>
        // task_StartEventTimer
        // </summary>
        private void StartWatcher()
        {
            Task task;
            CancellationTokenSource ctSource;

            lock (m_SyncRoot)
            {
                task = m_bufferDeliveringTask;
                ctSource = m_cancelBufferDeliveringTask;
            }

            // A new task is created only if none exists or the last one was cancelled. A repeated
            // RegisterEvents while the watcher runs keeps the existing task.
            if (task == null || ctSource.IsCancellationRequested)
            {
                lock (m_SyncRoot)
                {
                    // The previous source is disposed here, because StopWatcher cancels it but
                    // leaves it in place.
                    m_cancelBufferDeliveringTask?.Dispose();
                    m_cancelBufferDeliveringTask = new CancellationTokenSource();
                    // LongRunning is used because the loop occupies its thread until cancelled.
                    m_bufferDeliveringTask = new Task(ExecuteAcquisitionMain, TaskCreationOptions.LongRunning);
                    m_bufferDeliveringTask.Start();
                }
            }
        }
        #endregion event handling
        #endregion helper
        #endregion private
    }
}
