#pragma warning disable 1591, 0612
#region Designer generated code

namespace MELDERIX {

  #region Messages
  /// <summary>
  /// protobuf-net contract: field numbers 1 and 2 define the wire format and must stay in step with
  /// the server schema.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class AuthAPI {
    private string __pbn__uid;
private string __pbn__key;

[global::ProtoBuf.ProtoMember(1)]
    [global::System.ComponentModel.DefaultValue("")]
    public string uid {
      // Getters never return null; an unset field reads as an empty string.
      get { return __pbn__uid ?? ""; }
      set { __pbn__uid = value; }
    }
    /// <summary>Gets whether the "uid" field is set</summary>
    public bool ShouldSerializeuid() => __pbn__uid != null;
    /// <summary>Clears the value of the "uid" field</summary>
    public void Resetuid() => __pbn__uid = null;

    [global::ProtoBuf.ProtoMember(2)]
    [global::System.ComponentModel.DefaultValue("")]
    public string key {
      get { return __pbn__key ?? ""; }
      set { __pbn__key = value; }
    }
    /// <summary>Gets whether the "key" field is set</summary>
    public bool ShouldSerializekey() => __pbn__key != null;
    /// <summary>Clears the value of the "key" field</summary>
    public void Resetkey() => __pbn__key = null;
  }

  /// <summary>
  /// Reply carries only field 1; its number must match uid in AuthAPI's schema.
  /// </summary>
  [global::ProtoBuf.ProtoContract()]
  public class AuthReply {
    private string __pbn__uid;
[global::ProtoBuf.ProtoMember(1)]
    [global::System.ComponentModel.DefaultValue("")]
    public string uid {
      get { return __pbn__uid ?? ""; }
      set { __pbn__uid = value; }
    }
    /// <summary>Gets whether the "uid" field is set</summary>
    public bool ShouldSerializeuid() => __pbn__uid != null;
    /// <summary>Clears the value of the "uid" field</summary>
    public void Resetuid() => __pbn__uid = null;
  }

  #endregion

}

#endregion Designer generated code
