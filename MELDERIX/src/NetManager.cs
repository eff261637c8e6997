/*
 * Frames protobuf-encoded messages over a socket connection and dispatches what comes back.
 * Request encodes a message and writes a header of start marker, return flag, sequence number,
 * command id and payload length. It then sends the packet and, if a callback is given, parks it in
 * callBackMap under the sequence number. SocketMessage is fed by the SOCKET_MSG event and reads
 * the same header back. It restarts the heartbeat on heartbeat commands, hands replies with a
 * parked sequence number to their callback, and broadcasts everything else as an event named after
 * the command. Init must run first, since it sets the command table and creates the socket;
 * Dispose removes the listeners, the socket and the timers.
 */
using Mirror;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Timers;
using LitJson;
using MELDERIX.Util;
namespace MELDERIX
{
    class NetManager: ISingleton<NetManager>
    {
        public SocketManager socket;
        BaseCmd _baseCmd;
        // 已发送协议的序列号
        int req;
        //心跳间隔ID
        Timer heartBeatIntervalId;
        //心跳超时ID
        Timer heartBeatTimeoutId;
        /// <summary>
        /// Used both as the pause before each heartbeat is sent and as the wait for its reply, in
        /// milliseconds: with 8000, a silent server is dropped about 16 seconds after the last
        /// heartbeat message arrived.
        /// </summary>
        private int heartBeatTimeout = 8000;
        //发送的回调
        Dictionary<int, callObject> callBackMap = new Dictionary<int, callObject>();
        public void Init(BaseCmd baseCmd)
        {
            // The command table must be set before any message arrives, since SocketMessage and
            // GetCmdId call it without a null check.
            _baseCmd = baseCmd;
            AddEvents();
            socket = new SocketManager();
        }
        void AddEvents()
        {
            EventDispatcher.AddListener("SOCKET_CONNECT_SUC", SocketConnected);
            EventDispatcher.AddListener("SOCKET_DISCONNECT", SocketDisconnect);
            EventDispatcher.AddListener("SOCKET_ERROR", SocketError);
            EventDispatcher.AddListener("SOCKET_MSG", SocketMessage);
            EventDispatcher.AddListener("ResumeGame", OnResumeGame);
        }
        void RemoveEvents()
        {
            EventDispatcher.RemoveListener("SOCKET_CONNECT_SUC", SocketConnected);
            EventDispatcher.RemoveListener("SOCKET_DISCONNECT", SocketDisconnect);
            EventDispatcher.RemoveListener("SOCKET_ERROR", SocketError);
            EventDispatcher.RemoveListener("SOCKET_MSG", SocketMessage);
            EventDispatcher.RemoveListener("ResumeGame", OnResumeGame);
        }

        /// <summary>
        /// Swaps the command table in place; later sends and incoming messages resolve ids and
        /// names through the new one.
        /// </summary>
        public void SetCmd(BaseCmd baseCmd)
        {
            _baseCmd = baseCmd;
        }

        /// <summary>
        /// socket连接成功处理
        /// </summary>
        /// <param name="objects"></param>
        public void SocketConnected(object[] objects)
        {
            DebugTool.Log("MELDERIX.NetManager.SocketConnected......");
            // Reports network availability to the host app with state 1.
            JsonData sdkData = new JsonData();
            sdkData["state"] = 1;//有网络
            MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_game_network_state", sdkData);
        }

        /// <summary>
        /// 连接断开处理
        /// </summary>
        /// <param name="objects"></param>
        public void SocketDisconnect(object[] objects)
        {
            DebugTool.Log("MELDERIX.NetManager.SocketDisconnect......");
        }

        /// <summary>
        /// socket链接错误处理
        /// </summary>
        /// <param name="objects"></param>
        public void SocketError(object[] objects)
        {
            // objects must hold at least one element; the null-conditional only guards that
            // element's value.
            DebugTool.LogError("MELDERIX.NetManager.SocketError error:" + objects[0]?.ToString());
        }
        public void OnResumeGame(object[] objects)
        {
           
        }
        /// <summary>
        /// 后台返回指令
        /// </summary>
        /// <param name="objects"></param>
        public void SocketMessage(object[] objects)
        {
            // Header layout mirrors Request: ushort start marker, byte return flag, int sequence
            // number, ushort command id, ushort payload length, then that many payload bytes.
            ByteBuffer buffer = (ByteBuffer)objects[0];
            //不管任何CMD，第一个读的shrot都要是stx
            ushort stx = buffer.ReadShort();
            byte isReturn = buffer.ReadByte();
            int sn = buffer.ReadInt();
            ushort cmdId = buffer.ReadShort();
            ushort dataLen = buffer.ReadShort();
            byte[] data = buffer.ReadBytes(dataLen);
            // Unknown command ids are logged and dropped before any decoding or callback lookup.
            string cmdName = _baseCmd.GetCmdName(cmdId);
            if (cmdName == null)
            {
                DebugTool.LogError("MELDERIX.NetManager.SocketMessage error:not found cmdId：" + cmdId);
                return;
            }
            // Heartbeat messages skip decoding and callbacks; any heartbeat, reply or push,
            // restarts the timer cycle, which also stops a pending timeout.
            if (cmdId == _baseCmd.GetCmdId("MELDERIX.Heartbeat"))
            {
                heartbeat();
            }
            else
            {
                // Only feeds the log line; the same test is repeated below to pick the path.
                bool isCallBack = callBackMap.ContainsKey(sn) && isReturn == 1;
                DebugTool.Log(string.Format("MELDERIX.NetManager.SocketMessage(),fn:{0},cmdName:{1},sn:{2},dataLen:{3},isReturn:{4}",
                    cmdId, cmdName, sn, dataLen, isCallBack));
                if (isReturn == 1)//返回协议
                {
                    // Replies decode with the "Reply" message type, e.g. "MELDERIX.Login" becomes
                    // "MELDERIX.LoginReply"; pushed messages keep the plain name.
                    cmdName += "Reply";
                }
                // Decoding uses the adjusted name, so a reply and a push with the same command id
                // decode into different message types.
                var decodeMsg = ProtoTool.GetDecodeMsgBuf(cmdName, data);

                //如果该回调存在，并且该回调是回复消息，通过消息回调处理，否则通过消息通知的方式处理

                if (callBackMap.ContainsKey(sn) && isReturn == 1)
                {
                    //有sn，则是请求
                    if (decodeMsg != null)
                    {
                        // The callback runs before its entry is removed; if decoding yields null,
                        // no callback runs and the entry stays.
                        OnNotification1 fun = callBackMap[sn]._callBack;
                        if (fun != null)
                        {
                            fun(decodeMsg);
                        }
                        // Removal makes each callback one-shot: a second reply with the same
                        // sequence number finds no entry and is broadcast as a push.
                        callBackMap.Remove(sn);
                    }
                }
                else
                {
                    //后台主动推的消息，因为没有请求，所以没有callBack,通过通知的方式分发下去
                    EventDispatcher.Broadcast(cmdName, new object[] { decodeMsg });
                }
            }
        }
        public int GetCmdId(string cmdName)
        {
            return _baseCmd.GetCmdId(cmdName);
        }
        public void Connect(string host, int port)
        {
            socket.Connect(host, port);
        }

        /// <summary>
        /// The byte array is passed to Request as the message object, with no callback registered.
        /// </summary>
        public void Send(int cmdId, byte[] message)
        {
            Request(cmdId, message);
        }

        public void Request(int cmdId, object message,OnNotification1 callBack=null,bool isMask=false)
        {
            byte[] data = ProtoTool.GetEnCodeMsgBuf(message);
            // Fixed start marker written at the head of every packet; SocketMessage reads the same
            // field first.
            ushort stx = 29298;
            // Every outgoing packet carries return flag 1, the value SocketMessage uses to choose
            // the Reply type and the callback path.
            byte isReturn = 1;
            // Interlocked, since the heartbeat timer sends from a pool thread.
            int sn = System.Threading.Interlocked.Increment(ref req);
            // Payloads must fit in 65535 bytes to be described by the ushort length field written
            // below.
            int pkLen = data.Length;
            ByteBuffer buffer = new ByteBuffer();
            buffer.WriteShort(stx);
            buffer.WriteByte(isReturn);
            buffer.WriteUInt(sn);
            buffer.WriteShort((ushort)cmdId);
            buffer.WriteShort((ushort)pkLen);
            buffer.WriteBytes(data);
            socket.SendData(buffer);
            // Only requests with a callback get an entry; replies to the rest are broadcast as
            // events by SocketMessage.
            if (callBack != null)
            {
                callBackMap[sn] = new callObject(callBack, isMask);
            }
            // Wraps the counter: after the request numbered 1001, req becomes 1 and the next
            // request gets sequence number 2.
            if (req > 1000)
            {
                req = 1;
            }
        }

        #region 心跳
        /// <summary>
        /// Called on every heartbeat message and after authentication. It creates both one-shot
        /// timers on first use, stops them, then arms only the interval timer; stopping the timeout
        /// timer here is what keeps a responsive server connected.
        /// </summary>
        public void heartbeat()
        {
            if (heartBeatIntervalId == null)
            {
                heartBeatIntervalId = new Timer();
                heartBeatIntervalId.AutoReset = false;
                heartBeatIntervalId.Elapsed += heartBeatFun;
            }
            heartBeatIntervalId.Stop();

            if (heartBeatTimeoutId == null)
            {
                heartBeatTimeoutId = new Timer();
                heartBeatTimeoutId.AutoReset = false;
                heartBeatTimeoutId.Elapsed += heartBeatTimeoutFun;
            }
            heartBeatTimeoutId.Stop();


            heartBeatIntervalId.Interval = heartBeatTimeout;
            heartBeatIntervalId.Start();
        }

        /// <summary>
        /// Runs on a timer thread once the interval ends. It sends a heartbeat without a callback,
        /// because the reply is recognised by command id in SocketMessage, and then arms the
        /// timeout timer.
        /// </summary>
        void heartBeatFun(System.Object sender, ElapsedEventArgs e)
        {
            // Read once: Dispose may drop the timer while this runs.
            Timer timeoutTimer = heartBeatTimeoutId;
            if (timeoutTimer == null) return;
            HeartbeatAPI sdkData = new HeartbeatAPI();
            Request(_baseCmd.GetCmdId("MELDERIX.Heartbeat"), sdkData);
            timeoutTimer.Interval = heartBeatTimeout;
            timeoutTimer.Start();
        }

        /// <summary>
        /// Reached only when no heartbeat message stopped the timeout timer in time; it closes the
        /// connection but keeps the listeners and timer objects.
        /// </summary>
        void heartBeatTimeoutFun(System.Object sender, ElapsedEventArgs e)
        {
            DebugTool.LogError("MELDERIX.NetManager.heartBeatTimeoutFun Error:heatBeat timeOut!");
            Close();
        }
        #endregion
        /// <summary>
        /// Closes only the connection; unlike Dispose, the socket object, listeners and timers
        /// remain.
        /// </summary>
        public void Close()
        {
            if (socket != null)
            {
                socket.CloseSocket();
            }
        }

        /// <summary>
        /// Listeners are removed only when a socket exists. The timers are stopped and set to null,
        /// which a heartBeatFun already running sees as null and returns early on.
        /// </summary>
        public void Dispose()
        {
            if (socket != null)
            {
                Close();
                socket.Dispose();
                RemoveEvents();
            }
            if (heartBeatIntervalId != null)
            {
                heartBeatIntervalId.Stop();
                heartBeatIntervalId = null;
            }
            if (heartBeatTimeoutId != null)
            {
                heartBeatTimeoutId.Stop();
                heartBeatTimeoutId = null;
            }
        }

        /// <summary>
        /// Disposes the current instance and the MelderixSocket side, then clears the singleton
        /// reference.
        /// </summary>
        public static void DisposeAll()
        {
            if (Instance != null)
            {
                Instance.Dispose();
            }
            MelderixSocket.DisposeAll();
            ISingleton<NetManager>.Instance = null;
        }

        /// <summary>
        /// Pairs a reply callback with the isMask flag given to Request; callBackMap holds one per
        /// pending sequence number.
        /// </summary>
        class callObject
        {
            public callObject(OnNotification1 callBack,bool isMask)
            {
                _callBack = callBack;
                _isMask = isMask;
            }
            public OnNotification1 _callBack;
            public bool _isMask;
        }
    }
}
