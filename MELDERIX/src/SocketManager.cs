/*
 * Connect creates the socket on first use and wires its four callbacks through Init, which must
 * run only after socket is set because it writes straight into it. A close event clears the field,
 * so the next Connect builds and wires a new socket. Dispose detaches the callbacks before
 * releasing the socket. SendData writes to the current socket and needs a prior Connect.
 */
using System;
using UnityEngine;
using LitJson;
using Mirror;
using UnityEngine.SceneManagement;
using MELDERIX;


namespace MELDERIX
{
    /// <summary>
    /// Owns one MelderixSocket and turns its callbacks into EventDispatcher broadcasts.
    /// </summary>
    class SocketManager
    {
        MelderixSocket socket;
        public void Init()
        {
            socket.OnConnected = OnConnected;
            socket.OnSocketClose = OnSocketClose;
            socket.OnMessage = OnMessage;
            socket.OnSocketError = OnSocketError;
        }

        public void Connect(string host, int port)
        {
            if (socket == null)
            {
                socket = new MelderixSocket();
                Init();
            }

            DebugTool.Log("MELDERIX.SocketManager.Connect to " + host + ":" + port);
            socket.Connect(host, port);
        }

        public void OnConnected(System.Object _object)
        {
            EventDispatcher.Broadcast(BaseConst.Event.SOCKET.CONNECT_SUC, "");
        }

        /// <summary>
        /// The field is cleared before the broadcast, so a listener that calls Connect in response
        /// gets a fresh socket rather than the closed one.
        /// </summary>
        public void OnSocketClose(System.Object _object)
        {
            socket = null;
            EventDispatcher.Broadcast(BaseConst.Event.SOCKET.DISCONNECT, "");
        }

        public void OnSocketError(System.Object error)
        {
            EventDispatcher.Broadcast(BaseConst.Event.SOCKET.SOCKET_ERROR, error);
        }

        public void OnMessage(System.Object data)
        {
            EventDispatcher.Broadcast(BaseConst.Event.SOCKET.MESSAGE, data);
        }

        public void CloseSocket()
        {
            if (socket != null)
                socket.Close();
        }

        public void SendData(ByteBuffer data)
        {
            socket.SendData(data);
        }
        public void Dispose()
        {
            if (socket != null)
            {
                socket.OnConnected = null;
                socket.OnSocketClose = null;
                socket.OnMessage = null;
                socket.OnSocketError = null;
                socket.Dispose();
                socket = null;
            }
        }
    }
}
