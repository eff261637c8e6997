/*
 * Defines protobuf-net contracts for messages about managed players, mode switching, account
 * lookup, bots, orders, game start and finish results and NFT payloads, plus small encode, decode
 * and platform helpers. Most scalar fields keep a nullable backing field so an unset field can be
 * told apart from one set to its default. The getter substitutes 0 or an empty string,
 * ShouldSerializeX reports whether a value was assigned, and ResetX clears it. Repeated fields are
 * get-only lists that the serializer fills in place. ProtoTool turns a message into bytes and,
 * given a type name that PType resolves, turns bytes back into an object.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using UnityEngine;
using LitJson;

namespace MELDERIX
{
  [global::ProtoBuf.ProtoContract()]
  public class OnPlayerSetManaged
  {
    /// <summary>
    /// Null means never assigned: the getter still reads "", but ShouldSerializeplayerId returns
    /// false, so protobuf-net leaves field 1 out of the encoded bytes.
    /// </summary>
    private string __pbn__playerId;
    private uint? __pbn__isManaged;
    private string __pbn__appId;
    /// <summary>
    /// The number in ProtoMember is what goes on the wire; a property can be renamed freely, but
    /// renumbering it breaks compatibility with bytes already encoded under the old number.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1)]
    [global::System.ComponentModel.DefaultValue("")]
    public string playerId
    {
      get { return __pbn__playerId ?? ""; }
      set { __pbn__playerId = value; }
    }
    /// <summary>
    /// protobuf-net finds ShouldSerializeX methods by name; assigning "" explicitly makes the
    /// backing field non-null, so an empty string is then written even though it equals the
    /// DefaultValue.
    /// </summary>
    public bool ShouldSerializeplayerId() => __pbn__playerId != null;
    /// <summary>
    /// Resetting is the only way to stop the field from being serialized once any value, even "" or
    /// null-coalesced text, has been assigned.
    /// </summary>
    public void ResetplayerId() => __pbn__playerId = null;

    [global::ProtoBuf.ProtoMember(2)]
    public uint isManaged
    {
      // Reads 0 both when unset and when 0 was assigned; only ShouldSerializeisManaged separates
      // the two cases.
      get { return __pbn__isManaged ?? default(uint); }
      set { __pbn__isManaged = value; }
    }
    public bool ShouldSerializeisManaged() => __pbn__isManaged != null;
    public void ResetisManaged() => __pbn__isManaged = null;

    [global::ProtoBuf.ProtoMember(3)]
    [global::System.ComponentModel.DefaultValue("")]
    public string appId
    {
      get { return __pbn__appId ?? ""; }
      set { __pbn__appId = value; }
    }
    public bool ShouldSerializeappId() => __pbn__appId != null;
    public void ResetappId() => __pbn__appId = null;
  }

  /// <summary>
  /// With mode never assigned, the single field is skipped and the encoded message is zero bytes
  /// long.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class SwitchModeAPI
  {
    private uint? __pbn__mode;
    [global::ProtoBuf.ProtoMember(1)]
    public uint mode
    {
      get { return __pbn__mode ?? default(uint); }
      set { __pbn__mode = value; }
    }
    public bool ShouldSerializemode() => __pbn__mode != null;
    public void Resetmode() => __pbn__mode = null;
  }

  [global::ProtoBuf.ProtoContract()]
  public class SwitchModeReply
  {
    /// <summary>
    /// After decoding, the setter has run only if field 1 was present, so a non-null backing field
    /// means the reply really carried a code, even one of 0.
    /// </summary>
    private uint? __pbn__resultCode;
    [global::ProtoBuf.ProtoMember(1)]
    public uint resultCode
    {
      get { return __pbn__resultCode ?? default(uint); }
      set { __pbn__resultCode = value; }
    }
    public bool ShouldSerializeresultCode() => __pbn__resultCode != null;
    public void ResetresultCode() => __pbn__resultCode = null;
  }

  /// <summary>
  /// Same one-field uint layout as SwitchModeAPI, so bytes from either decode cleanly as the other;
  /// only the type name chosen at decode time tells them apart.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class OnPlayerSwitchMode
  {
    private uint? __pbn__mode;
    [global::ProtoBuf.ProtoMember(1)]
    public uint mode
    {
      get { return __pbn__mode ?? default(uint); }
      set { __pbn__mode = value; }
    }
    public bool ShouldSerializemode() => __pbn__mode != null;
    public void Resetmode() => __pbn__mode = null;
  }

  [global::ProtoBuf.ProtoContract()]
  public class GetAccountInfoAPI
  {
    /// <summary>
    /// Both ids are optional on the wire; an unset id is omitted, not sent as an empty string.
    /// </summary>
    private string __pbn__playerId;
    private string __pbn__appId;
    [global::ProtoBuf.ProtoMember(1)]
    [global::System.ComponentModel.DefaultValue("")]
    public string playerId
    {
      get { return __pbn__playerId ?? ""; }
      set { __pbn__playerId = value; }
    }
    public bool ShouldSerializeplayerId() => __pbn__playerId != null;
    public void ResetplayerId() => __pbn__playerId = null;

    [global::ProtoBuf.ProtoMember(2)]
    [global::System.ComponentModel.DefaultValue("")]
    public string appId
    {
      get { return __pbn__appId ?? ""; }
      set { __pbn__appId = value; }
    }
    public bool ShouldSerializeappId() => __pbn__appId != null;
    public void ResetappId() => __pbn__appId = null;
  }

  [global::ProtoBuf.ProtoContract()]
  public class GetAccountInfoReply
  {
    private uint? __pbn__resultCode;
    [global::ProtoBuf.ProtoMember(1)]
    public uint resultCode
    {
      get { return __pbn__resultCode ?? default(uint); }
      set { __pbn__resultCode = value; }
    }
    public bool ShouldSerializeresultCode() => __pbn__resultCode != null;
    public void ResetresultCode() => __pbn__resultCode = null;

    /// <summary>
    /// Plain auto-property with no ShouldSerialize method: a null account is not written, and a
    /// decoded reply without field 2 leaves account null, so callers check it before use.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2)]
    public Account account { get; set; }
  }

  [global::ProtoBuf.ProtoContract()]
  public class Bot
  {
    private string __pbn__playerId;
    private string __pbn__name;
    private string __pbn__avatar;
    private string __pbn__gender;
    /// <summary>
    /// Unset reads as level 0 through the getter.
    /// </summary>
    private int? __pbn__level;
    [global::ProtoBuf.ProtoMember(1)]
    [global::System.ComponentModel.DefaultValue("")]
    public string playerId
    {
      get { return __pbn__playerId ?? ""; }
      set { __pbn__playerId = value; }
    }
    public bool ShouldSerializeplayerId() => __pbn__playerId != null;
    public void ResetplayerId() => __pbn__playerId = null;

    [global::ProtoBuf.ProtoMember(2)]
    [global::System.ComponentModel.DefaultValue("")]
    public string name
    {
      get { return __pbn__name ?? ""; }
      set { __pbn__name = value; }
    }
    public bool ShouldSerializename() => __pbn__name != null;
    public void Resetname() => __pbn__name = null;

    [global::ProtoBuf.ProtoMember(3)]
    [global::System.ComponentModel.DefaultValue("")]
    public string avatar
    {
      get { return __pbn__avatar ?? ""; }
      set { __pbn__avatar = value; }
    }
    public bool ShouldSerializeavatar() => __pbn__avatar != null;
    public void Resetavatar() => __pbn__avatar = null;

    [global::ProtoBuf.ProtoMember(4)]
    [global::System.ComponentModel.DefaultValue("")]
    public string gender
    {
      get { return __pbn__gender ?? ""; }
      set { __pbn__gender = value; }
    }
    public bool ShouldSerializegender() => __pbn__gender != null;
    public void Resetgender() => __pbn__gender = null;

    [global::ProtoBuf.ProtoMember(5)]
    public int level
    {
      get { return __pbn__level ?? default(int); }
      set { __pbn__level = value; }
    }
    public bool ShouldSerializelevel() => __pbn__level != null;
    public void Resetlevel() => __pbn__level = null;
  }

  [global::ProtoBuf.ProtoContract()]
  public class JoinBotAPI
  {

    /// <summary>
    /// Created once and exposed without a setter, so protobuf-net appends decoded entries to this
    /// list instead of replacing it; an empty list writes no field 1 at all.
    /// </summary>
    private readonly global::System.Collections.Generic.List<Bot> _bots = new global::System.Collections.Generic.List<Bot>();
    [global::ProtoBuf.ProtoMember(1)]
    public global::System.Collections.Generic.List<Bot> bots
    {
      get { return _bots; }
    }

    /// <summary>
    /// An int, not a bool, on the wire; the getter reads 0 when the field was absent.
    /// </summary>
    private int? __pbn__isReady;
    [global::ProtoBuf.ProtoMember(2)]
    public int isReady
    {
      get { return __pbn__isReady ?? default(int); }
      set { __pbn__isReady = value; }
    }
    public bool ShouldSerializeisReady() => __pbn__isReady != null;
    public void ResetisReady() => __pbn__isReady = null;
  }

  [global::ProtoBuf.ProtoContract()]
  public class JoinBotReply
  {
    private uint? __pbn__resultCode;
    [global::ProtoBuf.ProtoMember(1)]
    public uint resultCode
    {
      get { return __pbn__resultCode ?? default(uint); }
      set { __pbn__resultCode = value; }
    }
    public bool ShouldSerializeresultCode() => __pbn__resultCode != null;
    public void ResetresultCode() => __pbn__resultCode = null;

    /// <summary>
    /// Repeated string field: decoding keeps the order the entries arrived in, and duplicates are
    /// kept as separate entries.
    /// </summary>
    private readonly global::System.Collections.Generic.List<string> _playerIds = new global::System.Collections.Generic.List<string>();
    [global::ProtoBuf.ProtoMember(2)]
    public global::System.Collections.Generic.List<string> playerIds
    {
      get { return _playerIds; }
    }
  }

  [global::ProtoBuf.ProtoContract()]
  public class CreateOrderAPI
  {
    private string __pbn__cmd;
    private int? __pbn__value;
    private string __pbn__toPlayerId;
    /// <summary>
    /// value and seq are plain int32 fields, so a negative number such as -1 is encoded as a
    /// ten-byte varint rather than a short zigzag form.
    /// </summary>
    private int? __pbn__seq;
    private string __pbn__toAppId;
    [global::ProtoBuf.ProtoMember(1)]
    [global::System.ComponentModel.DefaultValue("")]
    public string cmd
    {
      get { return __pbn__cmd ?? ""; }
      set { __pbn__cmd = value; }
    }
    public bool ShouldSerializecmd() => __pbn__cmd != null;
    public void Resetcmd() => __pbn__cmd = null;

    [global::ProtoBuf.ProtoMember(2)]
    public int value
    {
      get { return __pbn__value ?? default(int); }
      set { __pbn__value = value; }
    }
    public bool ShouldSerializevalue() => __pbn__value != null;
    public void Resetvalue() => __pbn__value = null;

    [global::ProtoBuf.ProtoMember(3)]
    [global::System.ComponentModel.DefaultValue("")]
    public string toPlayerId
    {
      get { return __pbn__toPlayerId ?? ""; }
      set { __pbn__toPlayerId = value; }
    }
    public bool ShouldSerializetoPlayerId() => __pbn__toPlayerId != null;
    public void ResettoPlayerId() => __pbn__toPlayerId = null;

    [global::ProtoBuf.ProtoMember(4)]
    public int seq
    {
      get { return __pbn__seq ?? default(int); }
      set { __pbn__seq = value; }
    }
    public bool ShouldSerializeseq() => __pbn__seq != null;
    public void Resetseq() => __pbn__seq = null;

    [global::ProtoBuf.ProtoMember(5)]
    [global::System.ComponentModel.DefaultValue("")]
    public string toAppId
    {
      get { return __pbn__toAppId ?? ""; }
      set { __pbn__toAppId = value; }
    }
    public bool ShouldSerializetoAppId() => __pbn__toAppId != null;
    public void ResettoAppId() => __pbn__toAppId = null;
  }

  [global::ProtoBuf.ProtoContract()]
  public class CreateOrderReply
  {
    private uint? __pbn__resultCode;
    [global::ProtoBuf.ProtoMember(1)]
    public uint resultCode
    {
      get { return __pbn__resultCode ?? default(uint); }
      set { __pbn__resultCode = value; }
    }
    public bool ShouldSerializeresultCode() => __pbn__resultCode != null;
    public void ResetresultCode() => __pbn__resultCode = null;
  }

  [global::ProtoBuf.ProtoContract()]
  public class OnGameStart
  {
    /// <summary>
    /// Left null when the notice carries no field 1, since no instance is created up front.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1)]
    public Game game { get; set; }
  }

  /// <summary>
  /// The room's game as sent in the login and start notices: its players, captain, state and
  /// round id.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class Game
  {
    /// <summary>
    /// Filled in place during decoding; a game with no players decodes to an empty list, never
    /// null.
    /// </summary>
    private readonly global::System.Collections.Generic.List<Player> _players = new global::System.Collections.Generic.List<Player>();
    [global::ProtoBuf.ProtoMember(1)]
    public global::System.Collections.Generic.List<Player> players
    {
      get { return _players; }
    }

    private string __pbn__captain;
    [global::ProtoBuf.ProtoMember(2)]
    [global::System.ComponentModel.DefaultValue("")]
    public string captain
    {
      get { return __pbn__captain ?? ""; }
      set { __pbn__captain = value; }
    }
    public bool ShouldSerializecaptain() => __pbn__captain != null;
    public void Resetcaptain() => __pbn__captain = null;

    /// <summary>
    /// Reads 0 when field 3 is absent, the same as an explicit 0.
    /// </summary>
    private uint? __pbn__state;
    [global::ProtoBuf.ProtoMember(3)]
    public uint state
    {
      get { return __pbn__state ?? default(uint); }
      set { __pbn__state = value; }
    }
    public bool ShouldSerializestate() => __pbn__state != null;
    public void Resetstate() => __pbn__state = null;

    private string __pbn__roundId;
    [global::ProtoBuf.ProtoMember(4)]
    [global::System.ComponentModel.DefaultValue("")]
    public string roundId
    {
      get { return __pbn__roundId ?? ""; }
      set { __pbn__roundId = value; }
    }
    public bool ShouldSerializeroundId() => __pbn__roundId != null;
    public void ResetroundId() => __pbn__roundId = null;
  }

  [global::ProtoBuf.ProtoContract()]
  public class Result
  {
    /// <summary>
    /// A 64-bit id, kept apart from the string playerId in field 2.
    /// </summary>
    private long? __pbn__uid;
    private string __pbn__playerId;
    private string __pbn__name;
    private string __pbn__avatar;
    private int? __pbn__award;
    private int? __pbn__score;
    private uint? __pbn__isEscaped;
    private int? __pbn__rank;
    private int? __pbn__isAI;
    private string __pbn__appId;
    private int? __pbn__isManaged;
    private string __pbn__extras;
    [global::ProtoBuf.ProtoMember(1)]
    public long uid
    {
      get { return __pbn__uid ?? default(long); }
      set { __pbn__uid = value; }
    }
    public bool ShouldSerializeuid() => __pbn__uid != null;
    public void Resetuid() => __pbn__uid = null;

    [global::ProtoBuf.ProtoMember(2)]
    [global::System.ComponentModel.DefaultValue("")]
    public string playerId
    {
      get { return __pbn__playerId ?? ""; }
      set { __pbn__playerId = value; }
    }
    public bool ShouldSerializeplayerId() => __pbn__playerId != null;
    public void ResetplayerId() => __pbn__playerId = null;

    [global::ProtoBuf.ProtoMember(3)]
    [global::System.ComponentModel.DefaultValue("")]
    public string name
    {
      get { return __pbn__name ?? ""; }
      // Every assignment URL-decodes, including the one protobuf-net makes while decoding, so
      // "Tom%20Lee" or "Tom+Lee" is stored as "Tom Lee" and re-encoding writes the decoded text.
      // Decoding repeats on each set: "%2520" becomes "%20", and a later result.name = result.name
      // turns it into " ", so copying through this setter is not idempotent.
      set { __pbn__name = WebUtility.UrlDecode(value); }
    }
    /// <summary>
    /// Checks the already decoded backing value, so a name set to any string counts as present.
    /// </summary>
    public bool ShouldSerializename() => __pbn__name != null;
    public void Resetname() => __pbn__name = null;

    [global::ProtoBuf.ProtoMember(4)]
    [global::System.ComponentModel.DefaultValue("")]
    public string avatar
    {
      get { return __pbn__avatar ?? ""; }
      set { __pbn__avatar = value; }
    }
    public bool ShouldSerializeavatar() => __pbn__avatar != null;
    public void Resetavatar() => __pbn__avatar = null;

    [global::ProtoBuf.ProtoMember(5)]
    public int award
    {
      get { return __pbn__award ?? default(int); }
      set { __pbn__award = value; }
    }
    public bool ShouldSerializeaward() => __pbn__award != null;
    public void Resetaward() => __pbn__award = null;

    [global::ProtoBuf.ProtoMember(6)]
    public int score
    {
      get { return __pbn__score ?? default(int); }
      set { __pbn__score = value; }
    }
    public bool ShouldSerializescore() => __pbn__score != null;
    public void Resetscore() => __pbn__score = null;

    [global::ProtoBuf.ProtoMember(7)]
    public uint isEscaped
    {
      get { return __pbn__isEscaped ?? default(uint); }
      set { __pbn__isEscaped = value; }
    }
    public bool ShouldSerializeisEscaped() => __pbn__isEscaped != null;
    public void ResetisEscaped() => __pbn__isEscaped = null;

    [global::ProtoBuf.ProtoMember(8)]
    public int rank
    {
      get { return __pbn__rank ?? default(int); }
      set { __pbn__rank = value; }
    }
    public bool ShouldSerializerank() => __pbn__rank != null;
    public void Resetrank() => __pbn__rank = null;

    [global::ProtoBuf.ProtoMember(9)]
    public int isAI
    {
      get { return __pbn__isAI ?? default(int); }
      set { __pbn__isAI = value; }
    }
    public bool ShouldSerializeisAI() => __pbn__isAI != null;
    public void ResetisAI() => __pbn__isAI = null;

    [global::ProtoBuf.ProtoMember(10)]
    [global::System.ComponentModel.DefaultValue("")]
    public string appId
    {
      get { return __pbn__appId ?? ""; }
      set { __pbn__appId = value; }
    }
    public bool ShouldSerializeappId() => __pbn__appId != null;
    public void ResetappId() => __pbn__appId = null;

    /// <summary>
    /// int here, while OnPlayerSetManaged.isManaged is uint; small non-negative values produce
    /// identical varint bytes either way.
    /// </summary>
    [global::ProtoBuf.ProtoMember(11)]
    public int isManaged
    {
      get { return __pbn__isManaged ?? default(int); }
      set { __pbn__isManaged = value; }
    }
    public bool ShouldSerializeisManaged() => __pbn__isManaged != null;
    public void ResetisManaged() => __pbn__isManaged = null;

    [global::ProtoBuf.ProtoMember(12)]
    [global::System.ComponentModel.DefaultValue("")]
    public string extras
    {
      get { return __pbn__extras ?? ""; }
      set { __pbn__extras = value; }
    }
    public bool ShouldSerializeextras() => __pbn__extras != null;
    public void Resetextras() => __pbn__extras = null;
  }

  [global::ProtoBuf.ProtoContract()]
  public class OnGameFinish
  {
    /// <summary>
    /// Repeated Result entries, appended in arrival order while decoding; one Result per entry in
    /// field 1.
    /// </summary>
    private readonly global::System.Collections.Generic.List<Result> _results = new global::System.Collections.Generic.List<Result>();
    [global::ProtoBuf.ProtoMember(1)]
    public global::System.Collections.Generic.List<Result> results
    {
      get { return _results; }
    }

    /// <summary>
    /// Reads 0 when the notice has no field 2.
    /// </summary>
    private uint? __pbn__reason;
    [global::ProtoBuf.ProtoMember(2)]
    public uint reason
    {
      get { return __pbn__reason ?? default(uint); }
      set { __pbn__reason = value; }
    }
    public bool ShouldSerializereason() => __pbn__reason != null;
    public void Resetreason() => __pbn__reason = null;

    private string __pbn__roundId;
    [global::ProtoBuf.ProtoMember(3)]
    [global::System.ComponentModel.DefaultValue("")]
    public string roundId
    {
      get { return __pbn__roundId ?? ""; }
      set { __pbn__roundId = value; }
    }
    public bool ShouldSerializeroundId() => __pbn__roundId != null;
    public void ResetroundId() => __pbn__roundId = null;
  }

  [global::ProtoBuf.ProtoContract()]
  public class NftData
  {
    /// <summary>
    /// Initialized inline and get-only, so a decoded NftData always has a list, empty when no
    /// payload arrived.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1)]
    public List<NftPayload> nftPayloads { get; } = new List<NftPayload>();
  }

  [global::ProtoBuf.ProtoContract()]
  public class NftPayload
  {
    /// <summary>
    /// The property names mix casing, but only the field numbers 1 to 5 matter on the wire.
    /// </summary>
    private string __pbn__richMediaType;
    private string __pbn__RichMediaUrl;
    private string __pbn__ContractAddress;
    private string __pbn__NftToken;
    private int? __pbn__ModelType;
    [global::ProtoBuf.ProtoMember(1)]
    [global::System.ComponentModel.DefaultValue("")]
    public string richMediaType
    {
      get { return __pbn__richMediaType ?? ""; }
      set { __pbn__richMediaType = value; }
    }
    public bool ShouldSerializerichMediaType() => __pbn__richMediaType != null;
    public void ResetrichMediaType() => __pbn__richMediaType = null;

    [global::ProtoBuf.ProtoMember(2)]
    [global::System.ComponentModel.DefaultValue("")]
    public string RichMediaUrl
    {
      get { return __pbn__RichMediaUrl ?? ""; }
      set { __pbn__RichMediaUrl = value; }
    }
    public bool ShouldSerializeRichMediaUrl() => __pbn__RichMediaUrl != null;
    public void ResetRichMediaUrl() => __pbn__RichMediaUrl = null;

    [global::ProtoBuf.ProtoMember(3)]
    [global::System.ComponentModel.DefaultValue("")]
    public string ContractAddress
    {
      get { return __pbn__ContractAddress ?? ""; }
      set { __pbn__ContractAddress = value; }
    }
    public bool ShouldSerializeContractAddress() => __pbn__ContractAddress != null;
    public void ResetContractAddress() => __pbn__ContractAddress = null;

    [global::ProtoBuf.ProtoMember(4)]
    [global::System.ComponentModel.DefaultValue("")]
    public string NftToken
    {
      get { return __pbn__NftToken ?? ""; }
      set { __pbn__NftToken = value; }
    }
    public bool ShouldSerializeNftToken() => __pbn__NftToken != null;
    public void ResetNftToken() => __pbn__NftToken = null;

    [global::ProtoBuf.ProtoMember(5)]
    public int ModelType
    {
      // Reads 0 when field 5 is absent, the same as an explicit 0.
      get { return __pbn__ModelType ?? default(int); }
      set { __pbn__ModelType = value; }
    }
    public bool ShouldSerializeModelType() => __pbn__ModelType != null;
    public void ResetModelType() => __pbn__ModelType = null;
  }
}

namespace MELDERIX.Util
{
  public class ProtoTool
  {
    /// <summary>
    /// Writes the message into a growable MemoryStream and returns ToArray, which copies just the
    /// written bytes, not the stream's spare capacity; a message with no fields set yields an empty
    /// array.
    /// </summary>
    public static byte[] GetEnCodeMsgBuf(object msg)
    {
      var memoryStream = new MemoryStream();
      ProtoBuf.Serializer.Serialize(memoryStream, msg);

      return memoryStream.ToArray();
    }

    /// <summary>
    /// Returns null when protoName resolves to no type, before the buffer is read; otherwise all of
    /// msgBuf is read as one message with no length prefix, and a null msgBuf makes the
    /// MemoryStream constructor throw.
    /// </summary>
    public static object GetDecodeMsgBuf(string protoName, byte[] msgBuf)
    {
      var type = GetProto(protoName);
      if (type == null)
      {
        return null;
      }

      // The stream wraps msgBuf without copying it, so the array should not change while decoding
      // runs.
      var memoryStream = new MemoryStream(msgBuf);
      return ProtoBuf.Serializer.Deserialize(type, memoryStream);
    }

    /// <summary>
    /// All name-to-type lookup for decoding goes through PType.FindType; whatever it returns for a
    /// name decides whether GetDecodeMsgBuf decodes or returns null.
    /// </summary>
    private static Type GetProto(string name)
    {
      return PType.FindType(name);
    }
  }
}

namespace MELDERIX.Util
{
  class PlatformUtil
  {
    public static bool IsMiniGame()
    {
      // True only for iOS and Android player runtimes; the Unity editor reports an editor platform
      // even when building for mobile, so it returns false there, as do desktop and WebGL.
      if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Accepts a flag sent either as a JSON boolean or as an int: an int is true when nonzero, so 1
    /// or -3 give true and 0 gives false. Every other JSON type, including Long and Double numbers,
    /// goes through the boolean cast, which works only when the data holds a boolean; a null data
    /// throws at GetJsonType.
    /// </summary>
    public static bool ToBoolean(JsonData data)
    {
      if (data.GetJsonType() != JsonType.Int)
      {
        return (bool)data;
      }
      else
      {
        return Convert.ToBoolean((int)data);
      }
    }
  }
}
