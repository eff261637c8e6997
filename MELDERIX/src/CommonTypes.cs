/*
 * Declares shared game-client types: status and environment enums with fixed numeric values, an
 * IResult contract exposing an Error string, generic and object-based callback delegates, and a
 * plain struct of per-avatar values.
 */
using UnityEngine;
namespace MELDERIX
{
  public enum BaseGameStatus
  {
    idle = 0,
    loading = 1,
    playing = 2,
  }

  public delegate void CallResultDelegate<T>(T result) where T : BaseCallResult;

  public enum EnvType
  {
    Pro = 1, // 生产环境
    Sim = 2, // 仿真环境
    Fat = 3, // fat环境
    Dev = 4, // 开发环境
  }

  public interface IResult
  {
    string Error { get; }
  }

  public delegate void OnNotification(object[] notific);
  public delegate void OnNotification1(object notific);

  public enum PlayerStatus:int
  {
    idle = 0,
    ready = 1,
    loaded = 2,
    escaped = 3,
    escaped_and_leave = 4,
    auto = 5,
    empty = 6,
  }

  public delegate void ResultDelegate<T>(T result) where T : IResult;
}

/// <summary>
/// Declared outside any namespace, so code can use it without importing MELDERIX.
/// </summary>
public struct AvatarInstanceInfo
{
  public Vector2 ws_pos;
  public Vector2 off_pos;
  public float size;
  public float speed;
  public int colorId;
  public int frame;
  public int randomNum;
}
