/*
 * Wraps game payloads in the protobuf Message envelope and sends them through a MelderixSocket, and
 * unwraps received buffers. Init must run first, because it creates both the socket and the
 * ISO-8859-1 encoding that the send and decode paths use.
 */
using System.Text;

namespace Avatar
{
/// <summary>
/// 网络服务类
/// </summary>
public class BaseNetMgr : Singleton<BaseNetMgr>
{     
    private MelderixSocket melderixSocket;
    private Encoding ISO88591Encoding;
    public void Init()
    {
        DebugMgr.GetInstance().Log("NetMgr Init","AVATAR");
        melderixSocket = new MelderixSocket();  
        // ISO-8859-1 maps each byte 0 to 255 to exactly one char, so raw bytes survive as a
        // string. For example, 0xE9 becomes U+00E9 and comes back as 0xE9.
        ISO88591Encoding = System.Text.Encoding.GetEncoding("ISO-8859-1");
    }
    /// <summary>
    /// 获取 socket 连接实例
    /// </summary>
    /// <returns></returns>
    public MelderixSocket GetGameSocket()
    {
        return melderixSocket;
    }

    /// <summary>
    /// 发送数据
    /// </summary>
    public void SendMelderixMessage(int modelID, int msgID, byte[] data)
    {

        // cmdCode is always 1 and protocolSwitch is 0, which marks a client-to-server request.
        Message message = new Message()
        {
            cmdCode = 1,
            cmdMerge = CmdMgr.getMergeCmd(modelID, msgID),
            protocolSwitch = 0,
            data = ISO88591Encoding.GetString(data)
        };

        byte[] dataToSend = ProtobufHelper.Serialize(message);

        ByteBuffer tsendBuf = new ByteBuffer();
        tsendBuf.WriteBytes(dataToSend);
        melderixSocket.SendData(tsendBuf);
    }

    public Message GetMessage(object data) {

        // The received object must be a ByteBuffer, or the cast throws.
        ByteBuffer byteBuf = (ByteBuffer)data;
        byte[] bytes = byteBuf.ToBytes();
        return (Message)ProtobufHelper.Deserialize(bytes, typeof(Message));
    }

    public byte[] GetDecodeData(string data){        
        // Reverses the string packing, turning Message.data back into the original payload bytes.
        return ISO88591Encoding.GetBytes(data);
    }

    public void Dispose()
    {
        if (melderixSocket != null)
        {
            melderixSocket.Dispose();
            melderixSocket = null;
        }  
        
    }

  
}
}
