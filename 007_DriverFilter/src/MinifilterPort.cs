using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using System.Xml.Serialization;
using System.Security;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security.AccessControl;
using System.Security.Principal;
using DriverFilter.CommonTypes;
using System.Threading;
using MessageHeader = ProtocolConstants.Messages.MessageHeader;
using ReplyResult = ProtocolConstants.Messages.ReplyResult;

static class MinifilterPort
{
    static IntPtr g_hPort = IntPtr.Zero;        // communication port handle
    static IntPtr g_hCompletion = IntPtr.Zero;  // completion port handle

    // HRESULT returned when the asynchronous read has been queued
    private const int HResultIoPending = -2147023899;
    // HRESULT returned when the port handle is no longer valid
    private const int HResultInvalidHandle = -2147024890;
    // HRESULT returned when the minifilter no longer waits for the reply
    private const int HResultNoWaiterForReply = -2145452000;
    // Win32 error returned when the completion port has been closed
    private const int ErrorInvalidHandle = 6;
    // Win32 error returned when the completion port is closed during a pending wait
    private const int ErrorAbandonedWait0 = 735;

    /// <summary>
    /// Returns the minifilter communication port handle.
    /// </summary>
    internal static IntPtr GetPortHandle()
    {
        return g_hPort;
    }

    /// <summary>
    /// Function used to zero a received message buffer.
    /// </summary>
    /// <param name="pData">The pointer to be cleared.</param>
    static void FreeScannerDataRef(IntPtr pData)
    {
        byte byZero = 0x00;
        for (int i = 0; i < MessageLayout.BufferLength; i++)
        {
            Marshal.WriteByte(pData, i, byZero);
        }
    }

    /// <summary>
    /// Function used to zero a reply buffer.
    /// </summary>
    /// <param name="pReply">The Pointer to be cleared.</param>
    /// <param name="iSize">The number of bytes to clear.</param>
    static void FreeScanReply(IntPtr pReply, int iSize)
    {
        byte byZero = 0x00;
        for (int i = 0; i < iSize; i++)
        {
            Marshal.WriteByte(pReply, i, byZero);
        }
    }

    /// <summary>
    /// This method stops the port workers
    /// </summary>
    internal static void Shutdown()
    {
        PortState.SetStopping(true);
    }

    /// <summary>
    /// Function called to wait for file access event messages from the minifilter.
    /// This function closes the port and completion port handles in case of error.
    /// </summary>
    /// <param name="sPortName">The minifilter communication port name provided by the client application.</param>
    /// <param name="fltConfig">The filter configuration to validate before waiting for messages.</param>
    /// <returns>The function returns an empty string if successfull or else returns the reason for failure in case of error.</returns>
    internal static string StartPort(string sPortName, FilterConfiguration fltConfig)
    {
        try
        {
            // Initialize Queue
            MessageBufferPool.ClearBuffers();

            // Initialize port and completion port handles.
            g_hPort = IntPtr.Zero;
            g_hCompletion = IntPtr.Zero;

            // Clear any previous errors
            PortState.Reset();

            // get the maximum number of threads allowed to run against this completion port
            Int32 maxThreadsCount = Math.Max(Environment.ProcessorCount, 2) + 1;
            WaitHandle[] handles = new WaitHandle[maxThreadsCount];
            // allocate room for the port handle returned by FilterConnectCommunicationPort
            IntPtr pScannerDataRef = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(System.IntPtr)));
            // connect to communication port
            int hResult = NativeFilterApi.FilterConnectCommunicationPort(String.Concat(ResourceStrings.GetString(-1071310072), sPortName), 0, IntPtr.Zero, 0, IntPtr.Zero, pScannerDataRef);
            // Any nonzero HRESULT is a failure. No port handle was returned, so only the allocated
            // buffer is freed.
            if (hResult != 0)
            {
                // Log error message
                Console.WriteLine(ResourceStrings.GetString(-1071310736) + hResult.ToString(CultureInfo.InvariantCulture));
                Logger.LogWrite(ResourceStrings.GetString(-1071309941), ResourceStrings.GetString(-1071310736) + hResult.ToString(CultureInfo.InvariantCulture));

                // Free allocated resources
                Marshal.FreeHGlobal(pScannerDataRef);

                // Return the error.
                return ResourceStrings.GetString(-1071310803);
            }
            // read the communication port returned by FilterConnectCommunicationPort
            g_hPort = Marshal.ReadIntPtr(pScannerDataRef);
            // Free allocated resources
            Marshal.FreeHGlobal(pScannerDataRef);

            // Validate the filter configuration
            string sConfigError = ConfigValidator.Validate(fltConfig);
            // The port is already connected at this point, so a configuration error has to close
            // it before returning.
            if (!string.IsNullOrEmpty(sConfigError))
            {
                // Log error message
                Logger.LogWrite(ResourceStrings.GetString(-1071309941), ResourceStrings.GetString(-1071310823) + sConfigError);

                // Close open handles
                if (!NativeFilterApi.CloseHandle(g_hPort))
                {
                    // Log error message
                    Logger.LogWrite(ResourceStrings.GetString(-1071309941), ResourceStrings.GetString(-1071309929));
                }

                // Return the error.
                return ResourceStrings.GetString(-1071310656);
            }

            // Create the completion port associated with the communication port.
            g_hCompletion = NativeFilterApi.CreateIoCompletionPort(g_hPort, IntPtr.Zero, IntPtr.Zero, (uint)maxThreadsCount);
            // A zero handle means the completion port could not be created. Only the communication
            // port needs closing then.
            if (g_hCompletion != IntPtr.Zero)
            {
                // Start the message workers; slot 0 of the array is kept for the reply worker.
                for (int i = 1; i < maxThreadsCount; i++)
                {
                    // Each worker signals its own event when it exits. StartPort waits on all of
                    // them before cleaning up.
                    handles[i] = new AutoResetEvent(false);
                    // Queue a user work item
                    ThreadPool.QueueUserWorkItem(MessageReceiveLoop, handles[i]);
                }

                handles[0] = new AutoResetEvent(false);
                ThreadPool.QueueUserWorkItem(MessageReplyLoop, handles[0]);

                // Allocate memory on the heap.
                // This memory used to get file access requests from the minifilter.
                IntPtr pPortMessage = Marshal.AllocHGlobal(MessageLayout.AllocationSize);
                // Zero out the message
                FreeScannerDataRef(pPortMessage);

                // The buffer starts with a NativeOverlapped and the message is read into the bytes
                // right after it. The buffer start is passed as the overlapped argument, so the
                // completion port hands that same address back to the reply loop, which then finds
                // the whole buffer again.
                IntPtr pOverlapped = new IntPtr(pPortMessage.ToInt64() + MessageLayout.OverlappedSize);

                hResult = NativeFilterApi.FilterGetMessage(g_hPort, pOverlapped, (uint)MessageLayout.MessageSize, pPortMessage);
                // The first read must be left pending. Any other result means no completion will
                // arrive, so the handles are closed here and the stopping flag is set through
                // FailWith. That lets the workers end and WaitAll return.
                if (hResult != HResultIoPending)
                {
                    // Log error message
                    Logger.LogWrite(ResourceStrings.GetString(-1071309941), ResourceStrings.GetString(-1071310514) + hResult.ToString(CultureInfo.InvariantCulture));

                    // Free the allocated resource
                    Marshal.FreeHGlobal(pPortMessage);

                    // Close connection port and completion port handles.
                    if (!NativeFilterApi.CloseHandle(g_hCompletion))
                    {
                        // Log error message
                        Logger.LogWrite(ResourceStrings.GetString(-1071309941), ResourceStrings.GetString(-1071309929));
                    }
                    g_hCompletion = IntPtr.Zero;
                    if (!NativeFilterApi.CloseHandle(g_hPort))
                    {
                        // Log error message
                        Logger.LogWrite(ResourceStrings.GetString(-1071309941), ResourceStrings.GetString(-1071309929));
                    }
                    g_hPort = IntPtr.Zero;

                    // Set the error.
                    PortState.FailWith(ResourceStrings.GetString(-1071310547));
                }

                // Wait for the worker threads to end or stop manually
                WaitHandle.WaitAll(handles);
                AuditWriter.Flush();
                AuditWriter.Close();

                Console.WriteLine(ResourceStrings.GetString(-1071310581));

                // Cleanup
                if (g_hCompletion != IntPtr.Zero)
                {
                    if (!NativeFilterApi.CloseHandle(g_hCompletion))
                    {
                        // Log error message
                        Logger.LogWrite(ResourceStrings.GetString(-1071309941), ResourceStrings.GetString(-1071309929));
                    }
                    g_hCompletion = IntPtr.Zero;
                }
            }
            else
            {
                // Log error message
                Logger.LogWrite(ResourceStrings.GetString(-1071309941), String.Concat(ResourceStrings.GetString(-1071310667), Marshal.GetLastWin32Error()));

                // Close open handles
                if (!NativeFilterApi.CloseHandle(g_hPort))
                {
                    // Log error message
                    Logger.LogWrite(ResourceStrings.GetString(-1071309941), ResourceStrings.GetString(-1071309929));
                }

                // Return the error.
                return ResourceStrings.GetString(-1071310486);
            }
            // This is reached after the workers have finished. The port is closed here unless
            // SetStopping already closed it and set the handle to zero.
            if (g_hPort != IntPtr.Zero)
            {
                if (!NativeFilterApi.CloseHandle(g_hPort))
                {
                    // Log error message
                    Logger.LogWrite(ResourceStrings.GetString(-1071309941), ResourceStrings.GetString(-1071309929));
                }
                g_hPort = IntPtr.Zero;
            }
            // Return Error or Success message
            return PortState.GetError();
        }
        catch (Exception ex)
        {
            Logger.LogWrite(ResourceStrings.GetString(-1071309941), ResourceStrings.GetString(-1071312173) + ex.ToString());
            return ResourceStrings.GetString(-1071312219);
        }
    }

    /// <summary>
    /// This function takes the queued messages and hands them to the message processor.
    /// </summary>
    /// <param name="mThreadContext">The event signalled when the thread ends</param>
    internal static void MessageReceiveLoop(object mThreadContext)
    {
        Console.WriteLine(ResourceStrings.GetString(-1071310571));

        // The thread stop when the service asks for it
        AutoResetEvent mEvent = (AutoResetEvent)mThreadContext;
        while (!PortState.IsStopping())
        {
            try
            {
                // IntPtr.Zero means the queue was empty. RentBuffer has already slept for the
                // back-off time in that case, so this loop does not spin.
                IntPtr pOverlapped = MessageBufferPool.RentBuffer();

                if (pOverlapped != IntPtr.Zero)
                {
                    // Received a message
                    bool bReply = false;
                    IntPtr pMessage = new IntPtr(pOverlapped.ToInt64() + Marshal.SizeOf(typeof(MessageHeader)));
                    // A queued copy starts at the request header, not at the overlapped, so here
                    // the header is at offset 0 and the message data follows it directly.
                    MessageHeader mHeap = (MessageHeader)Marshal.PtrToStructure(pOverlapped, typeof(MessageHeader));
                    string sError = MessageProcessor.CheckCfgFile(out bReply, ref mHeap, pMessage);

                    // Check for any error
                    if (!string.IsNullOrEmpty(sError))
                    {
                        // Log error message
                        Logger.LogWrite(ResourceStrings.GetString(-1071310347), ResourceStrings.GetString(-1071310418) + sError);
                        PortState.FailWith(ResourceStrings.GetString(-1071310438));
                        break;
                    }

                    // The receive worker owns the copy made by ReturnBuffer and frees it after
                    // processing. On the error path above it breaks out before this line.
                    Marshal.FreeHGlobal(pOverlapped);
                }
            }
            catch (Exception ex)
            {
                // Log error message
                Logger.LogWrite(ResourceStrings.GetString(-1071310347), ResourceStrings.GetString(-1071312173) + ex.ToString());
                PortState.FailWith(ResourceStrings.GetString(-1071309196));
                break;
            }
        }
        Console.WriteLine(ResourceStrings.GetString(-1071309272));
        // Worker thread exits.
        mEvent.Set();
    }

    /// <summary>
    /// This function waits for completed minifilter messages, sends the replies and queues the next read.
    /// </summary>
    /// <param name="mThreadContext">The event signalled when the thread ends</param>
    internal static void MessageReplyLoop(object mThreadContext)
    {
        Console.WriteLine(ResourceStrings.GetString(-1071309304));
        AutoResetEvent mEvent = (AutoResetEvent)mThreadContext;
        // Time at which the current message was dequeued
        long llTimeIni = 0;
        // Initialize memory for the number of transferred bytes
        IntPtr pTimeOut = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(UInt32)));
        // Initialize memory for the completion key
        IntPtr pGetMessage = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)));
        // Initialize memory for the returned overlapped pointer
        IntPtr pMessageResponse = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)));
        // The message buffer that completed
        IntPtr pOverlapped = IntPtr.Zero;
        // Initialize memory for the reply sent to the minifilter
        IntPtr pReply = Marshal.AllocHGlobal(ReplyMessageLayout.ReplySize);
        // Initialize memory for the system time
        IntPtr pTime = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(long)));

        while (!PortState.IsStopping())
        {
            try
            {
                int result;
                // Wait for a completed read on the completion port
                if (NativeFilterApi.GetQueuedCompletionStatus(g_hCompletion, pTimeOut, pGetMessage, pMessageResponse, uint.MaxValue))
                {
                    // A zero start time marks a failed time query. In that case the handling-time
                    // check below records 0.
                    llTimeIni = 0;
                    if (NativeFilterApi.NtQuerySystemTime(pTime) == 0)
                    {
                        llTimeIni = Marshal.ReadInt64(pTime);
                    }

                    AuditWriter.SetReceivedCount(AuditWriter.GetReceivedCount() + 1);
                }
                else
                {
                    // The completion port closed on purpose is not an error
                    result = Marshal.GetLastWin32Error();
                    // Errors 6 and 735 are expected when Shutdown closes the completion port. Only
                    // other errors are stored as a failure.
                    if (result != ErrorInvalidHandle && result != ErrorAbandonedWait0)
                    {
                        PortState.FailWith(ResourceStrings.GetString(-1071309293));
                        Logger.LogWrite(ResourceStrings.GetString(-1071309110), ResourceStrings.GetString(-1071309138) + result.ToString(CultureInfo.InvariantCulture));
                    }
                    break;
                }

                // This is the address of the buffer allocated in StartPort, since its
                // NativeOverlapped sits at offset 0. The buffer is reused for every following
                // read, so it stays owned by this loop until the loop ends.
                pOverlapped = Marshal.ReadIntPtr(pMessageResponse);

                // The request header follows the NativeOverlapped and the MessagePayload that the
                // filter API writes in front of the driver's data.
                IntPtr ptr = new IntPtr(pOverlapped.ToInt64() + MessageLayout.RequestHeaderOffset);
                MessageHeader message2 = (MessageHeader)Marshal.PtrToStructure(ptr, typeof(MessageHeader));
                // A message whose header does not carry the expected marker is taken as corrupt
                // and stops all workers.
                if (message2.Magic != 666)
                {
                    Logger.LogWrite(ResourceStrings.GetString(-1071309110), string.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(-1071309178), 666, message2.Magic));
                    PortState.FailWith(ResourceStrings.GetString(-1071308938));
                    break;
                }

                // The stated data size must fit the area allocated after the header. If it does
                // not, the message is rejected before its data is read.
                if (message2.Size > ProtocolConstants.MaxMessageDataLength)
                {
                    Logger.LogWrite(ResourceStrings.GetString(-1071309110), ResourceStrings.GetString(-1071308966));
                    PortState.FailWith(ResourceStrings.GetString(-1071308966));
                    break;
                }

                // Time between the minifilter sending the message and its reception
                long llTimeEnd = 0;
                if (NativeFilterApi.NtQuerySystemTime(pTime) == 0)
                {
                    llTimeEnd = Marshal.ReadInt64(pTime);
                }

                int iScannerTime = 0;
                if (llTimeEnd != 0)
                {
                    // NtQuerySystemTime counts 100-nanosecond intervals, so a difference of 10,000
                    // means 1 ms. The driver's Timestamp is subtracted here on the same scale.
                    iScannerTime = (int)(llTimeEnd - message2.Timestamp);
                }
                AuditWriter.SetScannerTime(iScannerTime);

                MessageLayout.ReceivedMessage received = (MessageLayout.ReceivedMessage)Marshal.PtrToStructure(pOverlapped, typeof(MessageLayout.ReceivedMessage));

                if (message2.ReplyRequired != 0)
                {
                    // Process the message and send the verdict to the filter driver
                    bool threatFound = false;
                    IntPtr pData = new IntPtr(ptr.ToInt64() + Marshal.SizeOf(typeof(MessageHeader)));
                    string result2 = MessageProcessor.CheckCfgFile(out threatFound, ref message2, pData);
                    if (!string.IsNullOrEmpty(result2))
                    {
                        Logger.LogWrite(ResourceStrings.GetString(-1071309110), ResourceStrings.GetString(-1071310418) + result2);
                        PortState.FailWith(ResourceStrings.GetString(-1071310438));
                        break;
                    }

                    ReplyMessageLayout.ReplyMessage threatRep = default(ReplyMessageLayout.ReplyMessage);
                    ReplyResult replyResult = default(ReplyResult);
                    threatRep.Header.MessageId = received.Payload.MessageId;
                    threatRep.Header.Status = 0;

                    MessageHeader mReply = default(MessageHeader);
                    mReply.Magic = 666;
                    mReply.MessageType = 11;
                    mReply.Size = Marshal.SizeOf(typeof(MessageHeader)) + Marshal.SizeOf(typeof(ReplyResult));
                    // The header written here plus ReplyResult must exactly fill the reply data
                    // length the driver expects. If it does not, the loop ends without sending a
                    // reply.
                    if (mReply.Size != ReplyMessageLayout.ExpectedReplyLength)
                    {
                        Logger.LogWrite(ResourceStrings.GetString(-1071309110), ResourceStrings.GetString(-1071309020));
                        break;
                    }

                    // The reply length stated by the driver must match the buffer built here. If
                    // they differ, the reply is not sent and the workers stop.
                    if (received.Payload.ReplyLength != ReplyMessageLayout.ReplySize)
                    {
                        Logger.LogWrite(ResourceStrings.GetString(-1071309110), ResourceStrings.GetString(-1071309052) + received.Payload.ReplyLength.ToString(CultureInfo.InvariantCulture) + ResourceStrings.GetString(-1071308805) + ReplyMessageLayout.ReplySize.ToString(CultureInfo.InvariantCulture));
                        PortState.FailWith(ResourceStrings.GetString(-1071308851));
                        break;
                    }

                    // Result 1 is sent when the check reports a threat and 0 otherwise.
                    if (threatFound)
                    {
                        replyResult.Result = 1;
                    }
                    else
                    {
                        replyResult.Result = 0;
                    }

                    // The whole reply buffer is zeroed first so that bytes not covered by the
                    // three structures are sent as zeros.
                    FreeScanReply(pReply, ReplyMessageLayout.ReplySize);
                    IntPtr ptrReplyPtr = new IntPtr(pReply.ToInt64() + ReplyMessageLayout.ReplyHeaderSize);
                    // Layout of the reply: the filter reply header at offset 0, then a
                    // MessageHeader, then the ReplyResult.
                    Marshal.StructureToPtr(threatRep, pReply, false);
                    Marshal.StructureToPtr(mReply, ptrReplyPtr, false);
                    Marshal.StructureToPtr(replyResult, new IntPtr(ptrReplyPtr.ToInt64() + Marshal.SizeOf(typeof(MessageHeader))), false);
                    result = NativeFilterApi.FilterReplyMessage(g_hPort, pReply, (uint)ReplyMessageLayout.ReplySize);

                    // HResultNoWaiterForReply means the driver stopped waiting for this message,
                    // for example after a timeout. It is only logged and processing continues.
                    if ((result != HResultNoWaiterForReply) && (result != 0))
                    {
                        Logger.LogWrite(ResourceStrings.GetString(-1071309110), ResourceStrings.GetString(-1071308887) + result.ToString(CultureInfo.InvariantCulture));
                        PortState.FailWith(ResourceStrings.GetString(-1071308918));
                        break;
                    }
                    if (result == HResultNoWaiterForReply)
                    {
                        Logger.LogWrite(ResourceStrings.GetString(-1071309110), ResourceStrings.GetString(-1071309718));
                    }
                }
                else
                {
                    // No reply expected: queue a copy of the message for the receive workers
                    MessageBufferPool.ReturnBuffer(ptr, MessageLayout.AllocationSize - MessageLayout.RequestHeaderOffset);
                }

                // Cleansing the message buffer
                FreeScannerDataRef(pOverlapped);

                // The message data follows the overlapped structure at the start of the buffer.
                IntPtr pPointer = new IntPtr(pOverlapped.ToInt64() + MessageLayout.OverlappedSize);

                long llTime = 0;
                if (NativeFilterApi.NtQuerySystemTime(pTime) == 0)
                {
                    llTime = Marshal.ReadInt64(pTime);
                }

                // Time spent handling the message
                int ms = 0;
                // Both readings must have succeeded and time must have moved forward. Otherwise 0
                // is recorded rather than a negative or meaningless span.
                if ((llTime > llTimeIni) && llTime != 0 && llTimeIni != 0)
                {
                    ms = (int)(llTime - llTimeIni);
                }

                AuditWriter.SetSendReplyApiToMessageApi(ms);

                // This queues the next read into the same buffer. HResultInvalidHandle is accepted
                // because the port may have just been closed by Shutdown. The loop then stops
                // through the stopping flag instead of reporting an error.
                result = NativeFilterApi.FilterGetMessage(g_hPort, pPointer, (uint)MessageLayout.MessageSize, pOverlapped);

                // check for threads end
                if ((result != HResultIoPending) && (result != HResultInvalidHandle))
                {
                    // Log error message
                    Logger.LogWrite(ResourceStrings.GetString(-1071309110), ResourceStrings.GetString(-1071310514) + result);
                    PortState.FailWith(ResourceStrings.GetString(-1071310547));
                    break;
                }
            }
            catch (Exception ex)
            {
                // Log error message
                Logger.LogWrite(ResourceStrings.GetString(-1071309110), ResourceStrings.GetString(-1071312173) + ex.ToString());
                PortState.FailWith(ResourceStrings.GetString(-1071309710));
                break;
            }
        }

        Marshal.FreeHGlobal(pReply);
        // pOverlapped contains the last port message
        if (pOverlapped != IntPtr.Zero)
        {
            // After the loop the buffer from the last completion is freed here. It is the same
            // single buffer StartPort allocated, so it is freed only once.
            Marshal.FreeHGlobal(pOverlapped);
        }
        Marshal.FreeHGlobal(pTimeOut);
        Marshal.FreeHGlobal(pGetMessage);
        Marshal.FreeHGlobal(pTime);
        Marshal.FreeHGlobal(pMessageResponse);
        Console.WriteLine(ResourceStrings.GetString(-1071309743));
        mEvent.Set();
    }

    /// <summary>
    /// Definition of a private class for queuing messages
    /// </summary>
    private static class MessageBufferPool
    {
        private static LinkedList<IntPtr> lstQueue = new LinkedList<IntPtr>();
        private static Mutex MessageQueueMutex = new Mutex();

        /// <summary>
        /// A ThreadStatic initializer runs only on the thread that first touches the class. Every
        /// other thread starts with 0, which is why RentBuffer resets 0 to 1 before using it.
        /// </summary>
        [ThreadStatic]
        private static int itrWait = 1;

        /// <summary>
        /// This function queues a copy of a minifilter message
        /// </summary>
        /// <param name="Overlapped">The minifilter message to be queued</param>
        /// <param name="bufferSize">The size of the minifilter message to be queued</param>
        internal static void ReturnBuffer(IntPtr Overlapped, int bufferSize)
        {
            bool WaitThreadQueue = MessageQueueMutex.WaitOne();
            try
            {
                // Once the queue holds the limit, further messages are not copied and are dropped.
                if (lstQueue.Count < FeatureFlags.ApiThreadLimitValue())
                {
                    // Make a copy of the buffer so when we return it             
                    IntPtr pCopyForQueue = Marshal.AllocHGlobal(bufferSize);
                    NativeFilterApi.RtlMoveMemory(pCopyForQueue, Overlapped, bufferSize);
                    // Put the message on the queue
                    lstQueue.AddLast(pCopyForQueue);
                }
            }
            finally
            {
                // Release the mutex so another thread can insert messages into the queue
                MessageQueueMutex.ReleaseMutex(); ;
            }
        }

        /// <summary>
        /// This function gets a message from the queue
        /// If the queue is empty, wait an increasing number of milliseconds before returning
        /// </summary>
        /// <returns>IntPtr the heap object of the raw bits to return.</returns>
        static internal IntPtr RentBuffer()
        {
            // Force a reset after an error
            if (itrWait == 0) itrWait = 1;

            // Function to return
            IntPtr returnThis = IntPtr.Zero;

            // Force the thread to wait reading from the queue
            bool WaitThreadQueue = MessageQueueMutex.WaitOne();
            try
            {
                // Have the messages been dequeued yet?
                if (lstQueue.Count != 0)
                {
                    // it seems like when theres work to do we reset the value to 1
                    if (lstQueue.Last != null)
                        returnThis = lstQueue.Last.Value;

                    // The newest message is taken first, so the queue is used last-in, first-out.
                    lstQueue.RemoveLast();
                    itrWait = 1;
                }
                else
                {
                    // make the waiting time processor-friendly
                    itrWait = itrWait * 2;
                    // The back-off doubles on each empty read: 2, 4, 8, 16, 32, 64, then it is
                    // capped at 100. The sleep below therefore lasts 1, 3, 7, 15, 31, 63 and then
                    // 99 ms.
                    if (itrWait > 100) itrWait = 100;
                }
            }
            finally
            {
                // Release the thread to wait reading from the queue
                MessageQueueMutex.ReleaseMutex(); ;
            }
            
            // We sleep outside the mutex so another thread could shove a packet within the queue
            if(itrWait > 1)
                Thread.Sleep(itrWait - 1);

            // Return the requested buffer or NULL if we did not dequeue a packet
            return returnThis;
        }

        /// <summary>
        /// Empties the waiting queue
        /// </summary>
        static internal void ClearBuffers()
        {
            // This only drops the queued pointers. The copies they point to are not freed here.
            bool WaitThreadQueue = MessageQueueMutex.WaitOne();
            try
            {
                // Remove all items from the list
                lstQueue.Clear();
            }
            finally
            {
                MessageQueueMutex.ReleaseMutex();
            }
        }
    }

    /// <summary>
    /// Sizes and layout of the reply sent to the minifilter
    /// </summary>
    private static class ReplyMessageLayout
    {
        /// <summary>
        /// The reply buffer size in bytes
        /// </summary>
        internal static readonly int ReplySize = Marshal.SizeOf(typeof(ReplyMessage)) - 1 + ProtocolConstants.ReplyDataLength;

        /// <summary>
        /// The size of the reply header that precedes the reply data
        /// </summary>
        internal static readonly int ReplyHeaderSize = Marshal.SizeOf(typeof(NativeFilterApi.ReplyMessageHeader));

        /// <summary>
        /// The size the reply data must have
        /// </summary>
        internal static readonly int ExpectedReplyLength = ProtocolConstants.ReplyDataLength;

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct ReplyMessage
        {
            internal NativeFilterApi.ReplyMessageHeader Header;
            internal ReplyPadding Padding;

            [StructLayout(LayoutKind.Sequential, Size = 1)]
            public struct ReplyPadding
            {
                public byte Value;
            }
        }
    }

    /// <summary>
    /// Sizes and layout of the messages received from the minifilter
    /// </summary>
    private static class MessageLayout
    {
        /// <summary>
        /// The number of bytes cleared in a message buffer
        /// </summary>
        internal static readonly int BufferLength = Marshal.SizeOf(typeof(ReceivedMessage)) - 1;

        /// <summary>
        /// The bytes allocated for a message buffer
        /// </summary>
        internal static readonly int AllocationSize = Marshal.SizeOf(typeof(ReceivedMessage)) - 1 + ProtocolConstants.MaxMessageDataLength;

        /// <summary>
        /// The overlap structure size in bytes
        /// </summary>
        internal static readonly int OverlappedSize = Marshal.SizeOf(typeof(NativeOverlapped));

        /// <summary>
        /// The message size passed to FilterGetMessage
        /// </summary>
        internal static readonly int MessageSize = Marshal.SizeOf(typeof(ReceivedMessage)) - 1 - Marshal.SizeOf(typeof(NativeOverlapped)) + ProtocolConstants.MaxMessageDataLength;

        /// <summary>
        /// The offset of the request header within a message buffer
        /// </summary>
        internal static readonly int RequestHeaderOffset = Marshal.SizeOf(typeof(NativeOverlapped)) + Marshal.SizeOf(typeof(NativeFilterApi.MessagePayload));

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct ReceivedMessage
        {
            internal NativeOverlapped Overlapped;
            internal NativeFilterApi.MessagePayload Payload;
            /// <summary>
            /// This one-byte placeholder marks the start of the variable message data, which can be
            /// up to MaxMessageDataLength bytes.
            /// </summary>
            internal ReceivedMessagePadding Padding;

            [StructLayout(LayoutKind.Sequential, Size = 1)]
            public struct ReceivedMessagePadding
            {
                public byte Value;
            }
        }
    }

    /// <summary>
    /// Stopping flag and last error shared by the port workers
    /// </summary>
    private static class PortState
    {
        private static bool bStopping;
        private static string sLastError = string.Empty;
        private static Mutex StateMutex = new Mutex();

        internal static bool IsStopping()
        {
            // This is read without StateMutex. The workers test it once per pass, so a stop can
            // take effect one pass late.
            return bStopping;
        }

        /// <summary>
        /// Sets the stopping flag; when stopping, the completion port and the communication port are closed
        /// </summary>
        internal static void SetStopping(bool stopping)
        {
            bool WaitState = StateMutex.WaitOne();
            try
            {
                if (stopping)
                {
                    if (g_hCompletion != IntPtr.Zero)
                    {
                        // Closing the completion port makes a GetQueuedCompletionStatus that waits
                        // forever return with ERROR_INVALID_HANDLE. The reply loop takes that as a
                        // normal stop.
                        if (!NativeFilterApi.CloseHandle(g_hCompletion))
                        {
                            Logger.LogWrite(ResourceStrings.GetString(-1071309941), ResourceStrings.GetString(-1071309929));
                        }
                        g_hCompletion = IntPtr.Zero;
                    }
                    if (g_hPort != IntPtr.Zero)
                    {
                        if (!NativeFilterApi.CloseHandle(g_hPort))
                        {
                            Logger.LogWrite(ResourceStrings.GetString(-1071309941), ResourceStrings.GetString(-1071309929));
                        }
                        g_hPort = IntPtr.Zero;
                    }
                }
                bStopping = stopping;
            }
            finally
            {
                StateMutex.ReleaseMutex();
            }
        }

        internal static string GetError()
        {
            bool WaitState = StateMutex.WaitOne();
            try
            {
                return sLastError;
            }
            finally
            {
                StateMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Stops the workers and stores the error
        /// </summary>
        internal static void FailWith(string error)
        {
            bool WaitState = StateMutex.WaitOne();
            try
            {
                // SetStopping takes StateMutex again on the same thread. A Mutex may be acquired
                // again by its owner, and each WaitOne is matched by its own ReleaseMutex.
                SetStopping(true);
                sLastError = error;
            }
            finally
            {
                StateMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Clears the stopping flag and the error
        /// </summary>
        internal static void Reset()
        {
            bool WaitState = StateMutex.WaitOne();
            try
            {
                // Passing false only clears the flag. Handles are closed only when stopping is
                // true.
                SetStopping(false);
                sLastError = string.Empty;
            }
            finally
            {
                StateMutex.ReleaseMutex();
            }
        }
    }
}
