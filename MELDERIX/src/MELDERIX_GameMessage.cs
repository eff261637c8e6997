/*
 * Declares the protobuf-net message contracts a game room client exchanges: requests named ...API,
 * replies named ...Reply, server notifications named On..., and the Account and Player records
 * nested inside them. Classes with no members, such as PingAPI, LeaveAPI or DisbandAPI, encode to
 * an empty payload, so which of them arrived is known only from whatever frames it, never from its
 * bytes. Most optional scalars keep a nullable backing field, and their getter falls back to -1, 0
 * or "". A ShouldSerialize and Reset pair, which protobuf-net finds by name, goes with each such
 * field. Wire identity rests on the ProtoMember numbers, so renumbering a member breaks decoding
 * of messages built with the old numbers.
 */
using UnityEngine;
using System;
using System.ComponentModel;
using System.Net;
using ProtoBuf;  

namespace MELDERIX
{
    //[P]唯一ID:MELDERIX-SManager-001/001
    //[N]心跳回复
    //[系统模块]系统模块
    //[功能模块]系统模块-鉴权
    //[概要说明]心跳回复
    //[修改履历]2020/06/15 新建
    //[接口名]HeartbeatReply
    //[格式]HeartbeatReply
    //[引数说明]HeartbeatReply
    //[返回值]无
    [ProtoContract]
    public class HeartbeatReply{}


    //[P]唯一ID:MELDERIX-LManager-001/001
    //[N]Ping请求
    //[系统模块]系统模块
    //[功能模块]系统模块-鉴权
    //[概要说明]Ping请求
    //[修改履历]2020/06/13 新建
    //[接口名]PingAPI
    //[格式]PingAPI
    //[引数说明]PingAPI
    //[返回值]无
    [ProtoContract]
    public class PingAPI{}


    //[P]唯一ID:MELDERIX-Manager-002/008
    //[N]array<result resultCode>
    //[系统模块]系统模块
    //[功能模块]系统模块-Ping
    //[概要说明]结果回复
    //[修改履历]2020/06/13 新建
    [ProtoContract]
    public class PingReply
    {
        /// <summary>
        /// Backing field that ShouldSerializeresultCode reads and ResetresultCode clears. The
        /// resultCode property below is tag 1, carried as an unsigned varint, and reads 0 when a
        /// received reply does not contain it.
        /// </summary>
        private uint? __pbn__resultCode;
        /// <summary>
        /// 结果码
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="resultCode", DataFormat = DataFormat.TwosComplement)]
        public uint resultCode { get;set; }
        public bool ShouldSerializeresultCode() => __pbn__resultCode != null;
        public void ResetresultCode() => __pbn__resultCode = null;

    }
    //[P]唯一ID:MELDERIX-LManager-001/001
    //[N]UpdateSstoken请求
    //[系统模块]系统模块
    //[功能模块]系统模块-鉴权
    //[概要说明]UpdateSstoken请求
    //[修改履历]2020/06/13 新建
    //[接口名]UpdateSstokenAPI
    //[格式]UpdateSstokenAPI
    //[引数说明]UpdateSstokenAPI
    //[返回值]无
    [ProtoContract]
    public class UpdateSstokenAPI{}


    //[P]唯一ID:MELDERIX-Manager-002/008
    //[N]array<result resultCode>
    //[系统模块]系统模块
    //[功能模块]系统模块-UpdateSstoken
    //[概要说明]结果回复
    //[修改履历]2020/06/13 新建
    [ProtoContract]
    public class UpdateSstokenReply
    {
        /// <summary>
        /// The layout matches PingReply exactly: one unsigned value at tag 1. A payload decodes
        /// into either class with the same code, so only the framing around it says which reply it
        /// is.
        /// </summary>
        private uint? __pbn__resultCode;
        /// <summary>
        /// 结果码
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="resultCode", DataFormat = DataFormat.TwosComplement)]
        public uint resultCode { get;set; }
        public bool ShouldSerializeresultCode() => __pbn__resultCode != null;
        public void ResetresultCode() => __pbn__resultCode = null;

    }
    //[P]唯一ID:MELDERIX-LManager-001/002
    //[N]进入房间操作请求
    //[系统模块]系统模块
    //[功能模块]系统模块-进入房间
    //[概要说明]进入房间操作请求
    //[修改履历]2020/06/13 变更 删除了 [version] 描述
    //[修改履历]2020/06/13 新建
    //[接口名]LoginAPI
    //[格式]LoginAPI
    //[引数说明]LoginAPI
    //[返回值]无
    [ProtoContract]
    public class LoginAPI{}


    //[P]唯一ID:MELDERIX-SManager-002/148
    //[N]服务端进入回复结构体
    //[系统模块]系统模块
    //[功能模块]系统模块-进入房间
    //[概要说明]服务端进入回复结构体
    //[修改履历]2020/06/13 新建
    [ProtoContract]
    public class LoginReply
    {

        /// <summary>
        /// The summary below gives 1 and 2 as the codes. A reply decoded without tag 1 leaves
        /// resultCode at its default 0, which is neither, so callers comparing against 1 treat a
        /// missing code as not successful.
        /// </summary>
        private uint? __pbn__resultCode;
        /// <summary>
        /// 1成功  2失败
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="resultCode", DataFormat = DataFormat.TwosComplement)]
        public uint resultCode { get;set; }
        public bool ShouldSerializeresultCode() => __pbn__resultCode != null;
        public void ResetresultCode() => __pbn__resultCode = null;
        
    }
    //[P]唯一ID:MELDERIX-LManager-001/019
    //[N]进入请求
    //[系统模块]系统模块
    //[功能模块]系统模块-压测
    //[概要说明]进入请求
    //[修改履历]2020/06/22 新建
    //[接口名]EnterAPI
    //[格式][SC]EnterAPI
    //[引数说明]*seatIndex 玩家编号
    //[引数说明]*teamId 队伍编号
    //[引数说明]*isSeatRandom 随机选择玩家
    //[返回值]无
    [ProtoContract]
    public class EnterAPI{

        /// <summary>
        /// A null backing field means no seat was chosen. The getter maps that to -1, the same
        /// value named in DefaultValue. A fresh EnterAPI therefore reads seatIndex -1 and, with
        /// ShouldSerializeseatIndex false, protobuf-net leaves tag 1 out.
        /// </summary>
        private int? __pbn__seatIndex;
        /// <summary>
        /// 玩家编号
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="seatIndex", DataFormat = DataFormat.TwosComplement), DefaultValue(-1)]
        public int seatIndex
        {
            // Trace: new EnterAPI() has a null backing field and returns -1. After seatIndex = 3
            // it returns 3. After ResetseatIndex() it returns -1 again.
            get { return __pbn__seatIndex ?? -1; }
            // Any assignment, even of -1, makes the backing field non-null, so
            // ShouldSerializeseatIndex becomes true and tag 1 is written. As a two's-complement
            // int32, -1 takes ten varint bytes, as every negative int32 does in protobuf.
            set { __pbn__seatIndex = value; }
        }
        /// <summary> Gets or sets whether the " seat Index" is explicitly set </summary>
        public bool ShouldSerializeseatIndex() => __pbn__seatIndex != null;
        /// <summary> Resets the " seat Index" to the implicit value </summary>
        public void ResetseatIndex() => __pbn__seatIndex = null;

        /// <summary>
        /// teamId falls back to 0, not -1 like seatIndex, so an unset team and team 0 read alike
        /// through the getter. Only ShouldSerializeteamId tells the two apart.
        /// </summary>
        private int? __pbn__teamId;
        /// <summary>
        /// 队伍编号
        /// </summary>
        [ProtoMember(2, IsRequired = false, Name="teamId", DataFormat = DataFormat.TwosComplement)]
        public int teamId
        {
            // Trace: unset gives 0; teamId = 2 gives 2; ResetteamId() gives 0 again.
            get { return __pbn__teamId ?? default(int); }
            set { __pbn__teamId = value; }
        }
        /// <summary> Gets or sets whether the "team Id" is explicitly set </summary>
        public bool ShouldSerializeteamId() => __pbn__teamId != null;
        /// <summary> Resets the "team Id" to the implicit value </summary>
        public void ResetteamId() => __pbn__teamId = null;

        /// <summary>
        /// isSeatRandom is an int carried as a varint, not a bool, so any int value can be
        /// assigned. Nothing here limits it to 0 and 1.
        /// </summary>
        private int? __pbn__isSeatRandom;
        /// <summary>
        /// 随机选择玩家
        /// </summary>
        [ProtoMember(3, IsRequired = false, Name="isSeatRandom", DataFormat = DataFormat.TwosComplement)]
        public int isSeatRandom
        {
            // The getter returns 0 when nothing was assigned, which is indistinguishable from an
            // explicit 0 except through ShouldSerializeisSeatRandom.
            get { return __pbn__isSeatRandom ?? default(int); }
            set { __pbn__isSeatRandom = value; }
        }
        /// <summary> Gets or sets whether the "is Seat Random" is explicitly set </summary>
        public bool ShouldSerializeisSeatRandom() => __pbn__isSeatRandom != null;
        /// <summary> Resets the "is Seat Random" to the implicit value </summary>
        public void ResetisSeatRandom() => __pbn__isSeatRandom = null;


    }


    //[P]唯一ID:MELDERIX-SManager-002/200
    //[N]结果回复
    //[系统模块]系统模块
    //[功能模块]系统模块-压测
    //[概要说明]结果回复
    //[修改履历]2020/06/22 新建
    [ProtoContract]
    public class EnterReply
    {

        /// <summary>
        /// The summary below names 1 and 2 as the outcomes. A reply that arrives without tag 1
        /// leaves resultCode at 0, so a check for 1 treats that reply as not successful.
        /// </summary>
        private uint? __pbn__resultCode;
        /// <summary>
        /// 1成功  2失败
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="resultCode", DataFormat = DataFormat.TwosComplement)]
        public uint resultCode { get;set; }
        public bool ShouldSerializeresultCode() => __pbn__resultCode != null;
        public void ResetresultCode() => __pbn__resultCode = null;

    }


    //[P]唯一ID:MELDERIX-LManager-001/014
    //[N]离开请求
    //[系统模块]系统模块
    //[功能模块]系统模块-压测
    //[概要说明]离开请求
    //[修改履历]2020/06/22 新建
    //[接口名]LeaveAPI
    //[格式][SC]LeaveAPI
    //[引数说明]无
    //[返回值]无
    [ProtoContract]
    public class LeaveAPI{}


    //[P]唯一ID:MELDERIX-Manager-002/008
    //[N]array<result resultCode>
    //[系统模块]系统模块
    //[功能模块]系统模块-离开
    //[概要说明]结果回复
    //[修改履历]2020/06/22 新建
    [ProtoContract]
    public class LeaveReply
    {

        /// <summary>
        /// Same single-field shape as the other replies: an unsigned code at tag 1 that defaults to
        /// 0 when absent.
        /// </summary>
        private uint? __pbn__resultCode;
        /// <summary>
        /// 结果码
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="resultCode", DataFormat = DataFormat.TwosComplement)]
        public uint resultCode { get;set; }
        public bool ShouldSerializeresultCode() => __pbn__resultCode != null;
        public void ResetresultCode() => __pbn__resultCode = null;

    }
    //[P]唯一ID:MELDERIX-HARES_GLORY-C-010-010-001
    //[N]Ready请求
    //[系统模块]系统模块
    //[功能模块]系统模块-Ready
    //[概要说明]Ready请求
    //[修改履历]2020/06/13 新建
    //[接口名]ReadyAPI
    //[格式]ReadyAPI
    //[引数说明]ReadyAPI
    //[返回值]无
    [ProtoContract]
    public class ReadyAPI
    {

        /// <summary>
        /// isReady is an unsigned value at tag 1. Nothing in this class restricts it to 0 or 1.
        /// </summary>
        private uint? __pbn__isReady;
        /// <summary>
        /// 是否准备
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="isReady", DataFormat = DataFormat.TwosComplement)]
        public uint isReady
        {
            get { return __pbn__isReady ?? default(uint); }
            set { __pbn__isReady = value; }
        }
        public bool ShouldSerializeisReady() => __pbn__isReady != null;
        public void ResetisReady() => __pbn__isReady = null;

    }

    //[P]唯一ID:MELDERIX-Manager-002/008
    //[N]结果回复
    //[系统模块]系统模块
    //[功能模块]系统模块-Ready
    //[概要说明]结果回复
    //[修改履历]2020/06/13 新建
    [ProtoContract]
    public class ReadyReply
    {

        /// <summary>
        /// Reply code at tag 1, unsigned. It reads 0 if the server's reply omits it.
        /// </summary>
        private uint? __pbn__resultCode;
        /// <summary>
        /// 结果码
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name = "resultCode", DataFormat = DataFormat.TwosComplement)]
        public uint resultCode { get; set; }
        public bool ShouldSerializeresultCode() => __pbn__resultCode != null;
        public void ResetresultCode() => __pbn__resultCode = null;

    }
    //[P]唯一ID:MELDERIX-LManager-001/001
    //[N]Start请求
    //[系统模块]系统模块
    //[功能模块]系统模块-Start
    //[概要说明]Start请求
    //[修改履历]2020/06/13 新建
    //[接口名]StartAPI
    //[格式]StartAPI
    //[引数说明]StartAPI
    //[返回值]无
    [ProtoContract]
    public class StartAPI
    {

        /// <summary>
        /// Null in this field means unset. The getter below substitutes "", so callers never
        /// receive null from reportGameInfoExtras.
        /// </summary>
        private string __pbn__reportGameInfoExtras;
        /// <summary>
        /// 对战信息(上报使用)
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="reportGameInfoExtras", DataFormat = DataFormat.Default), DefaultValue("")]
        public string reportGameInfoExtras
        {
            // Returns "" both for an unset field and for an explicit empty string.
            // ShouldSerializereportGameInfoExtras is what separates the two.
            get { return __pbn__reportGameInfoExtras ?? ""; }
            // Assigning null has the same effect as ResetreportGameInfoExtras: the field reverts
            // to unset and the getter yields "". Assigning "" instead keeps
            // ShouldSerializereportGameInfoExtras true.
            set { __pbn__reportGameInfoExtras = value; }
        }
        /// <summary> Gets or sets whether the "report Game Info Extras" is explicitly set </summary>
        public bool ShouldSerializereportGameInfoExtras() => __pbn__reportGameInfoExtras != null;
        /// <summary> Resets the "report Game Info Extras" to the implicit value </summary>
        public void ResetreportGameInfoExtras() => __pbn__reportGameInfoExtras = null;

        /// <summary>
        /// The key at tag 2 is stored independently of the extras at tag 1. Either can be set,
        /// reset or left empty without touching the other.
        /// </summary>
        private string __pbn__reportGameInfoKey;
        /// <summary>
        /// 对战信息key(上报使用)
        /// </summary>
        [ProtoMember(2, IsRequired = false, Name="reportGameInfoKey", DataFormat = DataFormat.Default), DefaultValue("")]
        public string reportGameInfoKey
        {
            // Same fallback as the extras: an unset key reads "".
            get { return __pbn__reportGameInfoKey ?? ""; }
            set { __pbn__reportGameInfoKey = value; }
        }
        /// <summary> Gets or sets whether the "report Game Info Key" is explicitly set </summary>
        public bool ShouldSerializereportGameInfoKey() => __pbn__reportGameInfoKey != null;
        /// <summary> Resets the "report Game Info Key" to the implicit value </summary>
        public void ResetreportGameInfoKey() => __pbn__reportGameInfoKey = null;

    }


    //[P]唯一ID:MELDERIX-Manager-002/008
    //[N]array<result resultCode>
    //[系统模块]系统模块
    //[功能模块]系统模块-Start
    //[概要说明]结果回复
    //[修改履历]2020/06/13 新建
    [ProtoContract]
    public class StartReply
    {

        /// <summary>
        /// Unsigned reply code at tag 1, defaulting to 0 when missing from the received message.
        /// </summary>
        private uint? __pbn__resultCode;
        /// <summary>
        /// 结果码
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="resultCode", DataFormat = DataFormat.TwosComplement)]
        public uint resultCode { get;set; }
        public bool ShouldSerializeresultCode() => __pbn__resultCode != null;
        public void ResetresultCode() => __pbn__resultCode = null;

    }
    //[P]唯一ID:MELDERIX-Manager-001/001
    //[N]设置对战信息请求
    //[系统模块]系统模块
    //[功能模块]系统模块-对战信息
    //[概要说明]设置对战信息请求
    //[修改履历]2020/06/16 新建
    //[接口名]SetReportGameExtrasAPI
    //[格式]SetReportGameExtrasAPI
    //[引数说明]SetReportGameExtrasAPI
    //[返回值]无
    [ProtoContract]
    public class SetReportGameExtrasAPI
    {

        /// <summary>
        /// The tags and types match StartAPI exactly: extras at tag 1 and key at tag 2, both
        /// strings. A payload encoded from one decodes into the other with the same values, and the
        /// two are told apart only by how they are framed.
        /// </summary>
        private string __pbn__reportGameInfoExtras;
        /// <summary>
        /// 对战信息(上报使用)
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="reportGameInfoExtras", DataFormat = DataFormat.Default), DefaultValue("")]
        public string reportGameInfoExtras
        {
            // Same null-to-"" fallback as StartAPI.reportGameInfoExtras. Setting null un-sets the
            // field rather than sending an empty string.
            get { return __pbn__reportGameInfoExtras ?? ""; }
            set { __pbn__reportGameInfoExtras = value; }
        }
        /// <summary> Gets or sets whether the "report Game Info Extras" is explicitly set </summary>
        public bool ShouldSerializereportGameInfoExtras() => __pbn__reportGameInfoExtras != null;
        /// <summary> Resets the "report Game Info Extras" to the implicit value </summary>
        public void ResetreportGameInfoExtras() => __pbn__reportGameInfoExtras = null;

        /// <summary>
        /// Key at tag 2. It is independent of the extras, and "" is returned when unset.
        /// </summary>
        private string __pbn__reportGameInfoKey;
        /// <summary>
        /// 对战信息key(上报使用)
        /// </summary>
        [ProtoMember(2, IsRequired = false, Name="reportGameInfoKey", DataFormat = DataFormat.Default), DefaultValue("")]
        public string reportGameInfoKey
        {
            get { return __pbn__reportGameInfoKey ?? ""; }
            set { __pbn__reportGameInfoKey = value; }
        }
        /// <summary> Gets or sets whether the "report Game Info Key" is explicitly set </summary>
        public bool ShouldSerializereportGameInfoKey() => __pbn__reportGameInfoKey != null;
        /// <summary> Resets the "report Game Info Key" to the implicit value </summary>
        public void ResetreportGameInfoKey() => __pbn__reportGameInfoKey = null;

    }


    //[P]唯一ID:MELDERIX-Manager-002/008
    //[N]array<result resultCode>
    //[系统模块]系统模块
    //[功能模块]系统模块-对战信息
    //[概要说明]结果回复
    //[修改履历]2020/06/16 新建
    [ProtoContract]
    public class SetReportGameExtrasReply
    {
        /// <summary>
        /// Unsigned code at tag 1. A reply missing it reads 0.
        /// </summary>
        private uint? __pbn__resultCode;
        /// <summary>
        /// 结果码
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="resultCode", DataFormat = DataFormat.TwosComplement)]
        public uint resultCode { get;set; }
        public bool ShouldSerializeresultCode() => __pbn__resultCode != null;
        public void ResetresultCode() => __pbn__resultCode = null;

    }
    //[P]唯一ID:MELDERIX-LManager-001/001
    //[N]加载完成请求
    //[系统模块]系统模块
    //[功能模块]系统模块-鉴权
    //[概要说明]加载完成请求
    //[修改履历]2020/06/13 新建
    //[接口名]LoadedAPI
    //[格式]LoadedAPI
    //[引数说明]无
    //[返回值]无
    [ProtoContract]
    public class LoadedAPI{}


    //[P]唯一ID:MELDERIX-Manager-002/008
    //[N]array<result resultCode>
    //[系统模块]系统模块
    //[功能模块]系统模块-加载完成
    //[概要说明]结果回复
    //[修改履历]2020/06/13 新建
    [ProtoContract]
    public class LoadedReply
    {

        /// <summary>
        /// Unsigned code at tag 1. Like the other replies, it is 0 when not present in the decoded
        /// message.
        /// </summary>
        private uint? __pbn__resultCode;
        /// <summary>
        /// 结果码
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="resultCode", DataFormat = DataFormat.TwosComplement)]
        public uint resultCode { get;set; }
        public bool ShouldSerializeresultCode() => __pbn__resultCode != null;
        public void ResetresultCode() => __pbn__resultCode = null;

    }
    //[P]唯一ID:MELDERIX-LManager-001/012
    //[N]踢出请求
    //[系统模块]系统模块
    //[功能模块]系统模块-踢出
    //[概要说明]踢出请求
    //[修改履历]2020/06/13 新建
    //[接口名]KickoutAPI
    //[引数说明]*seatIndex 玩家编号
    //[返回值]无
    [ProtoContract]
    public class KickoutAPI
    {

        /// <summary>
        /// seatIndex is declared uint here, while ChangeSeatAPI and ChangeCaptainAPI declare it
        /// int. A negative seat such as EnterAPI's -1 fallback therefore cannot be put into a kick
        /// request.
        /// </summary>
        private uint? __pbn__seatIndex;
        /// <summary>
        /// 玩家编号
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="seatIndex", DataFormat = DataFormat.TwosComplement)]
        public uint seatIndex
        {
            get { return __pbn__seatIndex ?? default(uint); }
            set { __pbn__seatIndex = value; }
        }
        public bool ShouldSerializeseatIndex() => __pbn__seatIndex != null;
        public void ResetseatIndex() => __pbn__seatIndex = null;

    }


    //[P]唯一ID:MELDERIX-Manager-002/008
    //[N]array<result resultCode>
    //[系统模块]系统模块
    //[功能模块]系统模块-踢出
    //[概要说明]结果回复
    //[修改履历]2020/06/13 新建
    [ProtoContract]
    public class KickoutReply
    {

        /// <summary>
        /// Unsigned reply code at tag 1, read as 0 when the server leaves it out.
        /// </summary>
        private uint? __pbn__resultCode;
        /// <summary>
        /// 结果码
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="resultCode", DataFormat = DataFormat.TwosComplement)]
        public uint resultCode { get;set; }
        public bool ShouldSerializeresultCode() => __pbn__resultCode != null;
        public void ResetresultCode() => __pbn__resultCode = null;

    }
    //[P]唯一ID:MELDERIX-LManager-001/016
    //[N]更换队长请求
    //[系统模块]系统模块
    //[功能模块]系统模块-更换队长
    //[概要说明]更换队长请求
    //[修改履历]2020/06/13 新建
    //[接口名]ChangeCaptainAPI
    //[引数说明]*seatIndex 玩家编号
    //[返回值]无
    [ProtoContract]
    public class ChangeCaptainAPI
    {

        /// <summary>
        /// Unlike EnterAPI, the fallback here is 0, so an unset seatIndex reads as seat 0. Check
        /// ShouldSerializeseatIndex to know whether a seat was actually chosen before the request
        /// is encoded.
        /// </summary>
        private int? __pbn__seatIndex;
        /// <summary>
        /// 玩家编号
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="seatIndex", DataFormat = DataFormat.TwosComplement)]
        public int seatIndex
        {
            // Trace: new ChangeCaptainAPI() gives 0; seatIndex = 1 gives 1; ResetseatIndex() gives
            // 0 again.
            get { return __pbn__seatIndex ?? default(int); }
            // Any assignment, 0 included, marks the field as set, so tag 1 is written even for
            // seat 0.
            set { __pbn__seatIndex = value; }
        }
        /// <summary> Gets or sets whether the "seat Index" is explicitly set </summary>
        public bool ShouldSerializeseatIndex() => __pbn__seatIndex != null;
        /// <summary> Resets the "seat Index" to the implicit value </summary>
        public void ResetseatIndex() => __pbn__seatIndex = null;

    }


    //[P]唯一ID:MELDERIX-Manager-002/008
    //[N]array<result resultCode>
    //[系统模块]系统模块
    //[功能模块]系统模块-更换队长
    //[概要说明]结果回复
    //[修改履历]2020/06/13 新建
    [ProtoContract]
    public class ChangeCaptainReply
    {

        /// <summary>
        /// Unsigned code at tag 1. It defaults to 0 if absent.
        /// </summary>
        private uint? __pbn__resultCode;
        /// <summary>
        /// 结果码
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="resultCode", DataFormat = DataFormat.TwosComplement)]
        public uint resultCode { get;set; }
        public bool ShouldSerializeresultCode() => __pbn__resultCode != null;
        public void ResetresultCode() => __pbn__resultCode = null;

    }
    //[P]唯一ID:MELDERIX-LManager-001/026
    //[N]逃跑请求
    //[系统模块]系统模块
    //[功能模块]系统模块-逃跑
    //[概要说明]逃跑请求
    //[修改履历]2020/06/22 新建
    //[接口名]EscapeAPI
    //[格式][SC]EscapeAPI
    //[引数说明]无
    //[返回值]无
    [ProtoContract]
    public class EscapeAPI{}


    //[P]唯一ID:MELDERIX-SManager-002/169
    //[N]结果回复
    //[系统模块]系统模块
    //[功能模块]系统模块-逃跑
    //[概要说明]结果回复
    //[修改履历]2020/06/22 新建
    [ProtoContract]
    public class EscapeReply
    {

        /// <summary>
        /// Per the summary below, the outcomes are 1 and 2. An escape reply decoded without tag 1
        /// leaves resultCode at 0.
        /// </summary>
        private uint? __pbn__resultCode;
        /// <summary>
        /// 1成功  2失败
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="resultCode", DataFormat = DataFormat.TwosComplement)]
        public uint resultCode { get;set; }
        public bool ShouldSerializeresultCode() => __pbn__resultCode != null;
        public void ResetresultCode() => __pbn__resultCode = null;

    }
    //[P]唯一ID:MELDERIX-LManager-001/035
    //[N]解散请求
    //[系统模块]系统模块
    //[功能模块]系统模块-解散
    //[概要说明]解散请求
    //[修改履历]2020/07/07 新建
    //[接口名]DisbandAPI
    //[格式][SC]DisbandAPI
    //[引数说明]无
    //[返回值]无
    [ProtoContract]
    public class DisbandAPI{}


    //[P]唯一ID:MELDERIX-SManager-002/155
    //[N]结果回复
    //[系统模块]系统模块
    //[功能模块]系统模块-解散
    //[概要说明]结果回复
    //[修改履历]2020/07/07 新建
    [ProtoContract]
    public class DisbandReply
    {

        /// <summary>
        /// Per the summary below, the outcomes are 1 and 2. A disband reply decoded without tag 1
        /// leaves resultCode at 0, which matches neither.
        /// </summary>
        private uint? __pbn__resultCode;
        /// <summary>
        /// 1成功  2失败
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="resultCode", DataFormat = DataFormat.TwosComplement)]
        public uint resultCode { get;set; }
        public bool ShouldSerializeresultCode() => __pbn__resultCode != null;
        public void ResetresultCode() => __pbn__resultCode = null;

    }
    //[P]唯一ID:MELDERIX-LManager-001/013
    //[N]换位请求
    //[系统模块]系统模块
    //[功能模块]系统模块-房间
    //[概要说明]换位请求
    //[修改履历]2020/06/13 新建
    //[接口名]ChangeSeatAPI
    //[引数说明]*seatIndex 玩家编号
    //[返回值]无
    [ProtoContract]
    public class ChangeSeatAPI
    {

        /// <summary>
        /// int seat with fallback 0, the same as ChangeCaptainAPI. An unset request and a request
        /// for seat 0 read the same through the getter.
        /// </summary>
        private int? __pbn__seatIndex;
        /// <summary>
        /// 玩家编号
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="seatIndex", DataFormat = DataFormat.TwosComplement)]
        public int seatIndex
        {
            // Trace: new ChangeSeatAPI() gives 0; seatIndex = 2 gives 2; ResetseatIndex() gives 0
            // again.
            get { return __pbn__seatIndex ?? default(int); }
            // Assigning any value, 0 included, sets the backing field, so ShouldSerializeseatIndex
            // turns true and the seat is sent.
            set { __pbn__seatIndex = value; }
        }
        /// <summary> Gets or sets whether the "seat Index" is explicitly set </summary>
        public bool ShouldSerializeseatIndex() => __pbn__seatIndex != null;
        /// <summary> Resets the "seat Index" to the implicit value </summary>
        public void ResetseatIndex() => __pbn__seatIndex = null;

    }


    //[P]唯一ID:MELDERIX-Manager-002/008
    //[N]array<result resultCode>
    //[系统模块]系统模块
    //[功能模块]系统模块-换位
    //[概要说明]结果回复
    //[修改履历]2020/06/13 新建
    [ProtoContract]
    public class ChangeSeatReply
    {

        /// <summary>
        /// Unsigned code at tag 1, read as 0 when the reply lacks it.
        /// </summary>
        private uint? __pbn__resultCode;
        /// <summary>
        /// 结果码
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="resultCode", DataFormat = DataFormat.TwosComplement)]
        public uint resultCode { get;set; }
        public bool ShouldSerializeresultCode() => __pbn__resultCode != null;
        public void ResetresultCode() => __pbn__resultCode = null;

    }
    //[P]唯一ID:MELDERIX-Manager-001/002
    //[N]Account
    //[系统模块]系统模块
    //[功能模块]系统模块-账号
    //[概要说明]Account
    //[修改履历]2020/06/13 新建
    [ProtoContract]
    public class Account
    {

        /// <summary>
        /// uid is a signed 64-bit value at tag 1 that reads 0 when absent. Account agrees with
        /// Player on tags 1 to 4 but diverges from tag 5 on: medal 5, gender 6, appId 7 and nftData
        /// 8 here, against seatIndex 5, state 6, teamId 7 and isAI 8 there. The two records cannot
        /// be decoded as each other.
        /// </summary>
        private long? __pbn__uid;
        /// <summary>
        /// 账号编号
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="uid", DataFormat = DataFormat.TwosComplement)]
        public long uid
        {
            // Returns 0 for a missing uid. ShouldSerializeuid distinguishes that from a uid of 0.
            get { return __pbn__uid ?? default(long); }
            set { __pbn__uid = value; }
        }
        /// <summary> Gets or sets whether the "uid" is explicitly set </summary>
        public bool ShouldSerializeuid() => __pbn__uid != null;
        /// <summary> Resets the "uid" to the implicit value </summary>
        public void Resetuid() => __pbn__uid = null;

        /// <summary>
        /// playerId is text at tag 2, separate from the numeric uid. The getter turns an absent
        /// value into "".
        /// </summary>
        private string __pbn__playerId;
        /// <summary>
        /// 玩家编号
        /// </summary>
        [ProtoMember(2, IsRequired = false, Name="playerId", DataFormat = DataFormat.Default), DefaultValue("")]
        public string playerId
        {
            get { return __pbn__playerId ?? ""; }
            set { __pbn__playerId = value; }
        }
        /// <summary> Gets or sets whether the "player Id" is explicitly set </summary>
        public bool ShouldSerializeplayerId() => __pbn__playerId != null;
        /// <summary> Resets the "player Id" to the implicit value </summary>
        public void ResetplayerId() => __pbn__playerId = null;

        /// <summary>
        /// Unlike Player.name, this setter stores the value exactly as given, with no URL decoding.
        /// Percent-escapes assigned here remain in the stored text.
        /// </summary>
        private string __pbn__name;
        /// <summary>
        /// 玩家名称
        /// </summary>
        [ProtoMember(3, IsRequired = false, Name="name", DataFormat = DataFormat.Default), DefaultValue("")]
        public string name
        {
            get { return __pbn__name ?? ""; }
            set { __pbn__name = value; }
        }
        /// <summary> Gets or sets whether the "name" is explicitly set </summary>
        public bool ShouldSerializename() => __pbn__name != null;
        /// <summary> Resets the "name" to the implicit value </summary>
        public void Resetname() => __pbn__name = null;

        /// <summary>
        /// Avatar text at tag 4. It reads "" when absent and is stored unchanged.
        /// </summary>
        private string __pbn__avatar;
        /// <summary>
        /// 头像
        /// </summary>
        [ProtoMember(4, IsRequired = false, Name="avatar", DataFormat = DataFormat.Default), DefaultValue("")]
        public string avatar
        {
            get { return __pbn__avatar ?? ""; }
            set { __pbn__avatar = value; }
        }
        /// <summary> Gets or sets whether the "avatar" is explicitly set </summary>
        public bool ShouldSerializeavatar() => __pbn__avatar != null;
        /// <summary> Resets the "avatar" to the implicit value </summary>
        public void Resetavatar() => __pbn__avatar = null;

        /// <summary>
        /// medal is a signed int at tag 5 that reads 0 when absent. A negative medal would take ten
        /// varint bytes on the wire.
        /// </summary>
        private int? __pbn__medal;
        /// <summary>
        /// 段位
        /// </summary>
        [ProtoMember(5, IsRequired = false, Name="medal", DataFormat = DataFormat.TwosComplement)]
        public int medal
        {
            get { return __pbn__medal ?? default(int); }
            set { __pbn__medal = value; }
        }
        /// <summary> Gets or sets whether the "medal" is explicitly set </summary>
        public bool ShouldSerializemedal() => __pbn__medal != null;
        /// <summary> Resets the "medal" to the implicit value </summary>
        public void Resetmedal() => __pbn__medal = null;

        /// <summary>
        /// gender is carried as a string here and in Player, not as a number. It reads "" when
        /// absent.
        /// </summary>
        private string __pbn__gender;
        /// <summary>
        /// 性别
        /// </summary>
        [ProtoMember(6, IsRequired = false, Name="gender", DataFormat = DataFormat.Default), DefaultValue("")]
        public string gender
        {
            get { return __pbn__gender ?? ""; }
            set { __pbn__gender = value; }
        }
        /// <summary> Gets or sets whether the "gender" is explicitly set </summary>
        public bool ShouldSerializegender() => __pbn__gender != null;
        /// <summary> Resets the "gender" to the implicit value </summary>
        public void Resetgender() => __pbn__gender = null;

        /// <summary>
        /// appId is tag 7 here but tag 9 in Player. nftData, declared after it, is a nested message
        /// with no backing field or Reset method, so it stays null until assigned or received.
        /// </summary>
        private string __pbn__appId;
        /// <summary>
        /// appid
        /// </summary>
        [ProtoMember(7, IsRequired = false, Name="appId", DataFormat = DataFormat.Default), DefaultValue("")]
        public string appId
        {
            get { return __pbn__appId ?? ""; }
            set { __pbn__appId = value; }
        }
        /// <summary> Gets or sets whether the "app Id" is explicitly set </summary>
        public bool ShouldSerializeappId() => __pbn__appId != null;
        /// <summary> Resets the "app Id" to the implicit value </summary>
        public void ResetappId() => __pbn__appId = null;

        /// <summary>
        /// nft数据
        /// </summary>
        [ProtoMember(8, IsRequired = false, Name="nftData", DataFormat = DataFormat.Default)]
        public NftData nftData { get;set; }

    }


    //[P]唯一ID:MELDERIX-Manager-001/002
    //[N]Player
    //[系统模块]系统模块
    //[功能模块]系统模块-成员
    //[概要说明]Player
    //[修改履历]2020/06/13 新建
    [ProtoContract]
    public class Player
    {
        /// <summary>
        /// uid at tag 1 and playerId at tag 2 line up with Account. From tag 5 on, the layouts
        /// differ; see the tag noted on each member below.
        /// </summary>
        private long? __pbn__uid;
        /// <summary>
        /// service内部编号
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="uid", DataFormat = DataFormat.TwosComplement)]
        public long uid
        {
            get { return __pbn__uid ?? default(long); }
            set { __pbn__uid = value; }
        }
        /// <summary> Gets or sets whether the "uid" is explicitly set </summary>
        public bool ShouldSerializeuid() => __pbn__uid != null;
        /// <summary> Resets the "uid" to the implicit value </summary>
        public void Resetuid() => __pbn__uid = null;

        /// <summary>
        /// External player id at tag 2. It reads "" when absent, like Account.playerId.
        /// </summary>
        private string __pbn__playerId;
        /// <summary>
        /// 外部用ID(玩家ID)
        /// </summary>
        [ProtoMember(2, IsRequired = false, Name="playerId", DataFormat = DataFormat.Default), DefaultValue("")]
        public string playerId
        {
            get { return __pbn__playerId ?? ""; }
            set { __pbn__playerId = value; }
        }
        /// <summary> Gets or sets whether the "player Id" is explicitly set </summary>
        public bool ShouldSerializeplayerId() => __pbn__playerId != null;
        /// <summary> Resets the "player Id" to the implicit value </summary>
        public void ResetplayerId() => __pbn__playerId = null;

        /// <summary>
        /// This field holds the form produced by the setter below, already URL-decoded, not the raw
        /// text that was received or assigned.
        /// </summary>
        private string __pbn__name;
        /// <summary>
        /// 玩家名称
        /// </summary>
        [ProtoMember(3, IsRequired = false, Name="name", DataFormat = DataFormat.Default), DefaultValue("")]
        public string name
        {
            get { return __pbn__name ?? ""; }
            // Every assignment runs through WebUtility.UrlDecode, so percent-escapes and '+'
            // become characters: "a%20b" stores "a b" and "a+b" also stores "a b". Decoding
            // happens again on each assignment. Assigning "50%2525" stores "50%25", and copying
            // that name into another Player stores "50%".
            set { __pbn__name = WebUtility.UrlDecode(value); }
        }
        /// <summary> Gets or sets whether the "name" is explicitly set </summary>
        public bool ShouldSerializename() => __pbn__name != null;
        /// <summary> Resets the "name" to the implicit value </summary>
        public void Resetname() => __pbn__name = null;

        /// <summary>
        /// Avatar at tag 4. It is stored unchanged and reads "" when absent.
        /// </summary>
        private string __pbn__avatar;
        /// <summary>
        /// 头像
        /// </summary>
        [ProtoMember(4, IsRequired = false, Name="avatar", DataFormat = DataFormat.Default), DefaultValue("")]
        public string avatar
        {
            get { return __pbn__avatar ?? ""; }
            set { __pbn__avatar = value; }
        }
        /// <summary> Gets or sets whether the "avatar" is explicitly set </summary>
        public bool ShouldSerializeavatar() => __pbn__avatar != null;
        /// <summary> Resets the "avatar" to the implicit value </summary>
        public void Resetavatar() => __pbn__avatar = null;

        /// <summary>
        /// seatIndex is tag 5 here, the tag Account uses for medal. It falls back to 0, so an
        /// absent seat reads as seat 0 unless ShouldSerializeseatIndex is checked.
        /// </summary>
        private int? __pbn__seatIndex;
        /// <summary>
        /// 座位编号
        /// </summary>
        [ProtoMember(5, IsRequired = false, Name="seatIndex", DataFormat = DataFormat.TwosComplement)]
        public int seatIndex
        {
            get { return __pbn__seatIndex ?? default(int); }
            set { __pbn__seatIndex = value; }
        }
        /// <summary> Gets or sets whether the "seat Index" is explicitly set </summary>
        public bool ShouldSerializeseatIndex() => __pbn__seatIndex != null;
        /// <summary> Resets the "seat Index" to the implicit value </summary>
        public void ResetseatIndex() => __pbn__seatIndex = null;

        /// <summary>
        /// state is an unsigned value at tag 6, the tag Account uses for its string gender.
        /// </summary>
        private uint? __pbn__state;
        /// <summary>
        /// 玩家状态
        /// </summary>
        [ProtoMember(6, IsRequired = false, Name="state", DataFormat = DataFormat.TwosComplement)]
        public uint state { get;set; }
        public bool ShouldSerializestate() => __pbn__state != null;
        public void Resetstate() => __pbn__state = null;

        /// <summary>
        /// teamId matches EnterAPI.teamId in type and in its 0 fallback, but it sits at tag 7 here
        /// and tag 2 there.
        /// </summary>
        private int? __pbn__teamId;
        /// <summary>
        /// 队伍编号
        /// </summary>
        [ProtoMember(7, IsRequired = false, Name="teamId", DataFormat = DataFormat.TwosComplement)]
        public int teamId
        {
            get { return __pbn__teamId ?? default(int); }
            set { __pbn__teamId = value; }
        }
        /// <summary> Gets or sets whether the "team Id" is explicitly set </summary>
        public bool ShouldSerializeteamId() => __pbn__teamId != null;
        /// <summary> Resets the "team Id" to the implicit value </summary>
        public void ResetteamId() => __pbn__teamId = null;

        /// <summary>
        /// The getter falls back to 0, so under the rule in the summary below, a Player whose isAI
        /// was never sent reads as a real person. Any nonzero value reads otherwise.
        /// </summary>
        private int? __pbn__isAI;
        /// <summary>
        /// 0代表为真实人
        /// </summary>
        [ProtoMember(8, IsRequired = false, Name="isAI", DataFormat = DataFormat.TwosComplement)]
        public int isAI
        {
            // Returns 0 when unset. ShouldSerializeisAI reveals whether the value was actually
            // provided.
            get { return __pbn__isAI ?? default(int); }
            set { __pbn__isAI = value; }
        }
        /// <summary> Gets or sets whether the "is AI" is explicitly set </summary>
        public bool ShouldSerializeisAI() => __pbn__isAI != null;
        /// <summary> Resets the "is AI" to the implicit value </summary>
        public void ResetisAI() => __pbn__isAI = null;

        /// <summary>
        /// appId is tag 9 here, after the Player-only fields. nftData follows at tag 10 with no
        /// backing field, so it stays null unless set.
        /// </summary>
        private string __pbn__appId;
        /// <summary>
        /// appid
        /// </summary>
        [ProtoMember(9, IsRequired = false, Name="appId", DataFormat = DataFormat.Default), DefaultValue("")]
        public string appId
        {
            get { return __pbn__appId ?? ""; }
            set { __pbn__appId = value; }
        }
        /// <summary> Gets or sets whether the "app Id" is explicitly set </summary>
        public bool ShouldSerializeappId() => __pbn__appId != null;
        /// <summary> Resets the "app Id" to the implicit value </summary>
        public void ResetappId() => __pbn__appId = null;

        /// <summary>
        /// nft数据
        /// </summary>
        [ProtoMember(10, IsRequired = false, Name="nftData", DataFormat = DataFormat.Default)]
        public NftData nftData { get;set; }

        /// <summary>
        /// gender is tag 11 here but tag 6 in Account. The getter gives "" when absent.
        /// </summary>
        private string __pbn__gender;
        /// <summary>
        /// 性别
        /// </summary>
        [ProtoMember(11, IsRequired = false, Name="gender", DataFormat = DataFormat.Default), DefaultValue("")]
        public string gender
        {
            get { return __pbn__gender ?? ""; }
            set { __pbn__gender = value; }
        }
        /// <summary> Gets or sets whether the "gender" is explicitly set </summary>
        public bool ShouldSerializegender() => __pbn__gender != null;
        /// <summary> Resets the "gender" to the implicit value </summary>
        public void Resetgender() => __pbn__gender = null;

    }
    //[P]唯一ID:MELDERIX-SManager-002/00
    //[N]玩家登录通知
    //[系统模块]系统模块
    //[功能模块]系统模块-鉴权
    //[概要说明]玩家登录通知
    //[修改履历]2020/06/13 新建
    [ProtoContract]
    public class OnPlayerLogin
    {

        /// <summary>
        /// Backing field for serverTime. It is declared ahead of account and game, but field order
        /// on the wire follows the ProtoMember numbers, not the order of declarations.
        /// </summary>
        private long? __pbn__serverTime;
        /// <summary>
        /// account at tag 1 is a nested Account with no fallback. It is null if the login notice
        /// omits it.
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="account", DataFormat = DataFormat.Default)]
        public Account account { get;set; }

        /// <summary>
        /// Tag 2 holds a nested Game message. This class gives it no fallback, so it stays null
        /// when the notice lacks it.
        /// </summary>
        [ProtoMember(2, IsRequired = false, Name="game", DataFormat = DataFormat.Default)]
        public Game game { get;set; }

        /// <summary>
        /// 当前服务器时间戳(毫秒)
        /// </summary>
        [ProtoMember(3, IsRequired = false, Name="serverTime", DataFormat = DataFormat.TwosComplement)]
        public long serverTime
        {
            // Returns 0 when no time was sent. ShouldSerializeserverTime tells a missing time from
            // one that is actually 0.
            get { return __pbn__serverTime ?? default(long); }
            // Assigning any value, 0 included, marks the time as present.
            set { __pbn__serverTime = value; }
        }
        /// <summary> Gets or sets whether the "server Time" is explicitly set </summary>
        public bool ShouldSerializeserverTime() => __pbn__serverTime != null;
        /// <summary> Resets the "server Time" to the implicit value </summary>
        public void ResetserverTime() => __pbn__serverTime = null;

    }


    //[P]唯一ID:MELDERIX-Manager-002/002
    //[N]角色更新玩家属性数据
    //[系统模块]系统模块
    //[功能模块]系统模块-玩家属性
    //[概要说明]角色更新玩家属性数据
    //[修改履历]2020/06/16 新建
    [ProtoContract]
    public class OnUpdateAccountAttributes
    {

        /// <summary>
        /// Carries a whole Account at tag 1, the same tag OnPlayerLogin uses for its account. The
        /// account part decodes the same way in both messages and is null here if omitted.
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="account", DataFormat = DataFormat.Default)]
        public Account account { get;set; }

    }
    //[P]唯一ID:MELDERIX-SManager-002/102
    //[N]玩家进入通知
    //[系统模块]系统模块
    //[功能模块]系统模块-房间
    //[概要说明]玩家进入通知
    //[修改履历]2020/06/13 新建
    [ProtoContract]
    public class OnPlayerEnter
    {

        /// <summary>
        /// 进入的玩家
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="player", DataFormat = DataFormat.Default)]
        public Player player { get;set; }

    }
    //[P]唯一ID:MELDERIX-SManager-002/103
    //[N]玩家离开通知
    //[系统模块]系统模块
    //[功能模块]系统模块-房间
    //[概要说明]玩家离开通知
    //[修改履历]2020/06/13 新建
    [ProtoContract]
    public class OnPlayerLeave
    {

        /// <summary>
        /// playerId and kickPlayerId are separate strings. Each reads "" when absent, so a leave
        /// with no kick target shows kickPlayerId as "".
        /// </summary>
        private string __pbn__playerId;
        /// <summary>
        /// 玩家编号
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="playerId", DataFormat = DataFormat.Default), DefaultValue("")]
        public string playerId
        {
            get { return __pbn__playerId ?? ""; }
            set { __pbn__playerId = value; }
        }
        /// <summary> Gets or sets whether the "player Id" is explicitly set </summary>
        public bool ShouldSerializeplayerId() => __pbn__playerId != null;
        /// <summary> Resets the "player Id" to the implicit value </summary>
        public void ResetplayerId() => __pbn__playerId = null;

        /// <summary>
        /// The getter yields "" both for a missing field and for one sent empty. Only
        /// ShouldSerializekickPlayerId, which checks the backing field, tells the two apart.
        /// </summary>
        private string __pbn__kickPlayerId;
        /// <summary>
        /// 被T的玩家ID
        /// </summary>
        [ProtoMember(2, IsRequired = false, Name="kickPlayerId", DataFormat = DataFormat.Default), DefaultValue("")]
        public string kickPlayerId
        {
            get { return __pbn__kickPlayerId ?? ""; }
            set { __pbn__kickPlayerId = value; }
        }
        /// <summary> Gets or sets whether the "kick Player Id" is explicitly set </summary>
        public bool ShouldSerializekickPlayerId() => __pbn__kickPlayerId != null;
        /// <summary> Resets the "kick Player Id" to the implicit value </summary>
        public void ResetkickPlayerId() => __pbn__kickPlayerId = null;

        /// <summary>
        /// appId goes with playerId (tags 3 and 1), and kickAppId goes with kickPlayerId (tags 4
        /// and 2). Each pair is stored and defaulted independently.
        /// </summary>
        private string __pbn__appId;
        /// <summary>
        /// appid
        /// </summary>
        [ProtoMember(3, IsRequired = false, Name="appId", DataFormat = DataFormat.Default), DefaultValue("")]
        public string appId
        {
            get { return __pbn__appId ?? ""; }
            set { __pbn__appId = value; }
        }
        /// <summary> Gets or sets whether the "app Id" is explicitly set </summary>
        public bool ShouldSerializeappId() => __pbn__appId != null;
        /// <summary> Resets the "app Id" to the implicit value </summary>
        public void ResetappId() => __pbn__appId = null;

        /// <summary>
        /// kickAppId falls back to "" like the other strings in this notice.
        /// </summary>
        private string __pbn__kickAppId;
        /// <summary>
        /// 被T的玩家appid
        /// </summary>
        [ProtoMember(4, IsRequired = false, Name="kickAppId", DataFormat = DataFormat.Default), DefaultValue("")]
        public string kickAppId
        {
            get { return __pbn__kickAppId ?? ""; }
            set { __pbn__kickAppId = value; }
        }
        /// <summary> Gets or sets whether the "kick App Id" is explicitly set </summary>
        public bool ShouldSerializekickAppId() => __pbn__kickAppId != null;
        /// <summary> Resets the "kick App Id" to the implicit value </summary>
        public void ResetkickAppId() => __pbn__kickAppId = null;

    }


    //[P]唯一ID:MELDERIX-SManager-002/100
    //[N]玩家准备数据通知
    //[系统模块]系统模块
    //[功能模块]系统模块-房间
    //[概要说明]玩家准备数据通知
    //[修改履历]2020/06/13 新建
    [ProtoContract]
    public class OnPlayerReady
    {

        /// <summary>
        /// playerId, isReady and appId occupy tags 1 to 3. isReady is a uint, as in ReadyAPI, but
        /// sits at tag 2 here instead of tag 1.
        /// </summary>
        private string __pbn__playerId;
        /// <summary>
        /// 玩家编号
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="playerId", DataFormat = DataFormat.Default), DefaultValue("")]
        public string playerId
        {
            get { return __pbn__playerId ?? ""; }
            set { __pbn__playerId = value; }
        }
        /// <summary> Gets or sets whether the "player Id" is explicitly set </summary>
        public bool ShouldSerializeplayerId() => __pbn__playerId != null;
        /// <summary> Resets the "player Id" to the implicit value </summary>
        public void ResetplayerId() => __pbn__playerId = null;

        private uint? __pbn__isReady;
        /// <summary>
        /// 是否准备
        /// </summary>
        [ProtoMember(2, IsRequired = false, Name="isReady", DataFormat = DataFormat.TwosComplement)]
        public uint isReady { get;set; }
        public bool ShouldSerializeisReady() => __pbn__isReady != null;
        public void ResetisReady() => __pbn__isReady = null;

        /// <summary>
        /// appId at tag 3. It reads "" when absent.
        /// </summary>
        private string __pbn__appId;
        /// <summary>
        /// appid
        /// </summary>
        [ProtoMember(3, IsRequired = false, Name="appId", DataFormat = DataFormat.Default), DefaultValue("")]
        public string appId
        {
            get { return __pbn__appId ?? ""; }
            set { __pbn__appId = value; }
        }
        /// <summary> Gets or sets whether the "app Id" is explicitly set </summary>
        public bool ShouldSerializeappId() => __pbn__appId != null;
        /// <summary> Resets the "app Id" to the implicit value </summary>
        public void ResetappId() => __pbn__appId = null;
    }


    //[P]唯一ID:MELDERIX-SManager-002/108
    //[N]玩家更换队长通知
    //[系统模块]系统模块
    //[功能模块]系统模块-房间
    //[概要说明]玩家更换队长通知
    //[修改履历]2020/06/13 新建
    [ProtoContract]
    public class OnChangeCaptain
    {

        /// <summary>
        /// This notice carries only playerId and appId. Unlike ChangeCaptainAPI it has no seat
        /// field, so a receiver works from ids, not seats.
        /// </summary>
        private string __pbn__playerId;
        /// <summary>
        /// 玩家编号
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="playerId", DataFormat = DataFormat.Default), DefaultValue("")]
        public string playerId
        {
            get { return __pbn__playerId ?? ""; }
            set { __pbn__playerId = value; }
        }
        /// <summary> Gets or sets whether the "player Id" is explicitly set </summary>
        public bool ShouldSerializeplayerId() => __pbn__playerId != null;
        /// <summary> Resets the "player Id" to the implicit value </summary>
        public void ResetplayerId() => __pbn__playerId = null;

        /// <summary>
        /// appId at tag 2. It reads "" when absent.
        /// </summary>
        private string __pbn__appId;
        /// <summary>
        /// appid
        /// </summary>
        [ProtoMember(2, IsRequired = false, Name="appId", DataFormat = DataFormat.Default), DefaultValue("")]
        public string appId
        {
            get { return __pbn__appId ?? ""; }
            set { __pbn__appId = value; }
        }
        /// <summary> Gets or sets whether the "app Id" is explicitly set </summary>
        public bool ShouldSerializeappId() => __pbn__appId != null;
        /// <summary> Resets the "app Id" to the implicit value </summary>
        public void ResetappId() => __pbn__appId = null;
    }


    //[P]唯一ID:MELDERIX-SManager-002/202
    //[N]玩家逃跑通知
    //[系统模块]系统模块
    //[功能模块]系统模块-房间
    //[概要说明]玩家逃跑通知
    //[修改履历]2020/06/22 新建
    [ProtoContract]
    public class OnPlayerEscape
    {

        /// <summary>
        /// Same two-field layout as OnChangeCaptain, with playerId at tag 1 and appId at tag 2. The
        /// bytes of one decode as the other, and only the framing decides which it is.
        /// </summary>
        private string __pbn__playerId;
        /// <summary>
        /// 玩家编号
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="playerId", DataFormat = DataFormat.Default), DefaultValue("")]
        public string playerId
        {
            get { return __pbn__playerId ?? ""; }
            set { __pbn__playerId = value; }
        }
        /// <summary> Gets or sets whether the "player Id" is explicitly set </summary>
        public bool ShouldSerializeplayerId() => __pbn__playerId != null;
        /// <summary> Resets the "player Id" to the implicit value </summary>
        public void ResetplayerId() => __pbn__playerId = null;

        /// <summary>
        /// appId at tag 2. It falls back to "".
        /// </summary>
        private string __pbn__appId;
        /// <summary>
        /// appid
        /// </summary>
        [ProtoMember(2, IsRequired = false, Name="appId", DataFormat = DataFormat.Default), DefaultValue("")]
        public string appId
        {
            get { return __pbn__appId ?? ""; }
            set { __pbn__appId = value; }
        }
        /// <summary> Gets or sets whether the "app Id" is explicitly set </summary>
        public bool ShouldSerializeappId() => __pbn__appId != null;
        /// <summary> Resets the "app Id" to the implicit value </summary>
        public void ResetappId() => __pbn__appId = null;
    }

    //[P]唯一ID:MELDERIX-SManager-002/107
    //[N]玩家换位通知
    //[系统模块]系统模块
    //[功能模块]系统模块-房间
    //[概要说明]玩家换位通知
    //[修改履历]2020/06/13 新建
    [ProtoContract]
    public class OnPlayerChangeSeat
    {

        /// <summary>
        /// Tags here are playerId 1, seatIndex 2 and appId 3. playerId reads "" when absent.
        /// </summary>
        private string __pbn__playerId;
        /// <summary>
        /// 玩家编号
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="playerId", DataFormat = DataFormat.Default), DefaultValue("")]
        public string playerId
        {
            get { return __pbn__playerId ?? ""; }
            set { __pbn__playerId = value; }
        }
        /// <summary> Gets or sets whether the "player Id" is explicitly set </summary>
        public bool ShouldSerializeplayerId() => __pbn__playerId != null;
        /// <summary> Resets the "player Id" to the implicit value </summary>
        public void ResetplayerId() => __pbn__playerId = null;

        /// <summary>
        /// seatIndex is an int with fallback 0, matching ChangeSeatAPI, so an absent seat reads as
        /// 0. ShouldSerializeseatIndex shows whether one was actually sent.
        /// </summary>
        private int? __pbn__seatIndex;
        /// <summary>
        /// 座位编号
        /// </summary>
        [ProtoMember(2, IsRequired = false, Name="seatIndex", DataFormat = DataFormat.TwosComplement)]
        public int seatIndex
        {
            // Trace: decoded without tag 2, the backing field is null and the getter returns 0.
            // Decoded with 4, it returns 4.
            get { return __pbn__seatIndex ?? default(int); }
            set { __pbn__seatIndex = value; }
        }
        /// <summary> Gets or sets whether the "seat Index" is explicitly set </summary>
        public bool ShouldSerializeseatIndex() => __pbn__seatIndex != null;
        /// <summary> Resets the "seat Index" to the implicit value </summary>
        public void ResetseatIndex() => __pbn__seatIndex = null;

        /// <summary>
        /// appId at tag 3. It reads "" when absent.
        /// </summary>
        private string __pbn__appId;
        /// <summary>
        /// appid
        /// </summary>
        [ProtoMember(3, IsRequired = false, Name="appId", DataFormat = DataFormat.Default), DefaultValue("")]
        public string appId
        {
            get { return __pbn__appId ?? ""; }
            set { __pbn__appId = value; }
        }
        /// <summary> Gets or sets whether the "app Id" is explicitly set </summary>
        public bool ShouldSerializeappId() => __pbn__appId != null;
        /// <summary> Resets the "app Id" to the implicit value </summary>
        public void ResetappId() => __pbn__appId = null;
    }
    //[P]唯一ID:MELDERIX-CCS-C-005-012-012
    //[N]托管请求
    //[系统模块]系统模块
    //[功能模块]系统模块-托管
    //[概要说明]托管请求
    //[文件]MELDERIX_LManager_Request.csv
    //[修改履历]2020/06/16 新建
    //[接口名]SetManagedAPI
    //[格式]SetManagedAPI
    //[引数说明]SetManagedAPI
    //[返回值]无
    [ProtoContract]
    public class SetManagedAPI
    {

        /// <summary>
        /// isManaged is an unsigned value at tag 1. This class enforces no range on it.
        /// </summary>
        private uint? __pbn__isManaged;
        /// <summary>
        /// 是否托管
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="isManaged", DataFormat = DataFormat.TwosComplement)]
        public uint isManaged
        {
            get { return __pbn__isManaged ?? default(uint); }
            set { __pbn__isManaged = value; }
        }
        public bool ShouldSerializeisManaged() => __pbn__isManaged != null;
        public void ResetisManaged() => __pbn__isManaged = null;

    }


    //[P]唯一ID:MELDERIX-CCS-C-005-012-012
    //[N]array<result resultCode>
    //[系统模块]系统模块
    //[功能模块]系统模块-托管
    //[概要说明]结果回复
    //[修改履历]2020/06/16 新建
    [ProtoContract]
    public class SetManagedReply
    {
        /// <summary>
        /// The last reply type, with the same single unsigned code at tag 1 as every other reply
        /// here. It reads 0 when absent.
        /// </summary>
        private uint? __pbn__resultCode;
        /// <summary>
        /// 结果码
        /// </summary>
        [ProtoMember(1, IsRequired = false, Name="resultCode", DataFormat = DataFormat.TwosComplement)]
        public uint resultCode { get;set; }
        public bool ShouldSerializeresultCode() => __pbn__resultCode != null;
        public void ResetresultCode() => __pbn__resultCode = null;

    }
}
