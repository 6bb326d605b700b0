using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace EvvoVik
{
    /// <summary>
    /// Configuration entry point for image frame acquisition
    /// </summary>
    public unsafe partial class CDataStream
    {
        /// <summary>
        /// The handle starts null, so every queue command returns false until nativeHandle is
        /// assigned. featureMap is not set here, so FeatureMap returns null until it is.
        /// </summary>
        internal CDataStream(String id, CDevice parentDevice, NativeObject* featureMap)
        {
            this.id = id;
            this.parentDevice = parentDevice;
            nativeStream = featureMap;
            buffers = new List<CBuffer>();
            nativeHandle = null;
        }


        /// <summary>
        /// Standard type query
        /// </summary>
        /// <returns>ID</returns>
        [Obfuscation]
        public String GetID()
        {
            return id;
        }



        /// <summary>
        /// Grab engine command: Discards acquired data
        /// </summary>
        [Obfuscation]
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean DiscardAllBuffers()
        {
            return PerformAcquisitionQueueCommand(ACQ_QUEUE_COMMAND_TYPE.ACQ_QUEUE_ALL_DISCARD);
        }


        /// <summary>
        /// Grab engine command: Discards output buffers
        /// </summary>
        [Obfuscation]
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean DiscardOutputBuffers()
        {
            return PerformAcquisitionQueueCommand(ACQ_QUEUE_COMMAND_TYPE.ACQ_QUEUE_OUTPUT_DISCARD);
        }


        /// <summary>
        /// Grab engine command: Moves output buffers into the input-pool
        /// </summary>
        [Obfuscation]
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean FlushAllToInputQueue()
        {
            return PerformAcquisitionQueueCommand(ACQ_QUEUE_COMMAND_TYPE.ACQ_QUEUE_ALL_TO_INPUT);
        }


        /// <summary>
        /// Grab engine command: Moves input buffers into the output pool
        /// </summary>
        [Obfuscation]
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean FlushInputToOutputQueue()
        {
            return PerformAcquisitionQueueCommand(ACQ_QUEUE_COMMAND_TYPE.ACQ_QUEUE_INPUT_TO_OUTPUT);
        }


        /// <summary>
        /// Grab engine command: Moved unused buffers into the input pool
        /// </summary>
        [Obfuscation]
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean FlushUnqueuedToInputQueue()
        {
            return PerformAcquisitionQueueCommand(ACQ_QUEUE_COMMAND_TYPE.ACQ_QUEUE_UNQUEUED_TO_INPUT);
        }



        /// <summary>
        /// Returns true only when nativeHandle is non-null. The command value is used only to name
        /// the log entry.
        /// </summary>
        private Boolean PerformAcquisitionQueueCommand(ACQ_QUEUE_COMMAND_TYPE command)
        {
            // Features are detached from every buffer before the command is logged. This happens
            // for every command, even when nativeHandle is null.
            foreach (var buffer in buffers)
            {
                buffer.DetachFeatures();
            }

            // The enum is cast to int and named by GetAcqQueueName. A value that table does not
            // know is logged as CUSTOM[ n ].
            CGlobals.LogCall("DSFlushQueue", id, CGlobals.GetAcqQueueName((int)command));

            return nativeHandle != null;
        }


        /// <summary>
        /// Returns feature map of GenTL's Datastream module
        /// </summary>
        [Obfuscation]
        public CFeatureMap FeatureMap
        {
            get { return featureMap; }
        }


        internal void* nativeHandle;
        internal NativeObject* nativeStream;
        internal String id;
        internal CDevice parentDevice;
        internal CFeatureMap featureMap;
        internal List<CBuffer> buffers;
    }
}
