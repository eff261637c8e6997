/*
 * Defines the protobuf envelope for every packet to or from the game server. The field numbers 1
 * to 7 fix the wire format, and data carries the payload bytes as an ISO-8859-1 string.
 */
using ProtoBuf;

namespace Avatar
{
/// <summary>
/// 网络接受和发送通用的包
/// </summary>
[ProtoContract]
public class Message
{
    /// <summary>
    /// 命令码
    /// </summary>
    [ProtoMember(1)]
    public int cmdCode { get; set; }
    //发送/接受方向开关0表示客户端请求服务器，1表示服务器请求客户端
    [ProtoMember(2)]
    public int protocolSwitch { get; set; }
    /// <summary>
    /// cmdCode或者modelId与 cmdId合并码
    /// </summary>
    [ProtoMember(3)]
    public int cmdMerge { get; set; }
    /// <summary>
    /// 请求状态  响应状态0
    /// </summary>
    [ProtoMember(4)]
    public int responseStatus { get; set; }
    //异常/验证描述字段，若responseStatus不为0时，存放的是异常信息或验证信息
    [ProtoMember(5)]
    public string validMsg { get; set; }
    /// <summary>
    /// 业务数据
    /// </summary>
    [ProtoMember(6)]
    public string data { get; set; }
    /// <summary>
    /// BaseNetMgr.SendMelderixMessage never sets this field, so it goes out as 0.
    /// </summary>
    [ProtoMember(7)]
    public int msgId { get; set; }
}
}
