/*
 * Declares an empty protobuf-net contract type with no serializable members.
 */
using UnityEngine;
using ProtoBuf;
using Mirror;

namespace MELDERIX
{
    /// <summary>
    /// Without members, a serialized instance carries no field data.
    /// </summary>
    [ProtoContract]
    public class HeartbeatAPI
    {
    }
}
