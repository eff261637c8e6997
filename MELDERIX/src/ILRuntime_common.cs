/*
 * Registers every MELDERIX message and data type with ProtoBuf.PType under its namespace-qualified
 * name, logs before and after, and returns early if a previous call already did the registration.
 * DebugTool filters Unity console output by one static level that every caller shares; that level
 * is 0, and so silent, until SetLogLevel is called. HotFixBindingVar has one static method, KeepBindings,
 * that calls many Unity, DOTween, TextMesh Pro, profiling and collection APIs with concrete
 * argument types. Its instance fields create Mirror SyncVar and generic collections over a fixed
 * set of eleven element types. ChatMsg is a plain record that serves as the element type of one of
 * those collections.
 */
using System;

/// <summary>
/// Holds public fields only, with no behaviour; KeepBindings uses it as the element type of a Stack.
/// </summary>
public class ChatMsg{
	public string msg;
	public string pid;
	public int score;
}

public class ILRuntime_common{
	/// <summary>
	/// Safe to call more than once: the second and later calls return as soon as the first
	/// registered type is found.
	/// </summary>
	public static void Initialize(){
		MELDERIX.DebugTool.Log ("MELDERIX.CPP.InitEx begin...Initialize");
		// MELDERIX.AuthAPI is registered first below, so finding it means an earlier call already
		// ran. If FindType throws, the empty catch swallows the exception and registration goes
		// ahead as if nothing were registered.
		try{
			if(ProtoBuf.PType.FindType("MELDERIX.AuthAPI") != null){
				return;
			}
		}catch{

		}

// Each string key is the type's own full name, namespace included, so a lookup by full name
// resolves to the same type. API/Reply pairs are registered next to each other, with the On*
// notification types among them.
ProtoBuf.PType.RegisterType("MELDERIX.AuthAPI",typeof(MELDERIX.AuthAPI)); 
ProtoBuf.PType.RegisterType("MELDERIX.AuthReply",typeof(MELDERIX.AuthReply)); 
ProtoBuf.PType.RegisterType("MELDERIX.HeartbeatAPI",typeof(MELDERIX.HeartbeatAPI)); 
ProtoBuf.PType.RegisterType("MELDERIX.HeartbeatReply",typeof(MELDERIX.HeartbeatReply)); 
ProtoBuf.PType.RegisterType("MELDERIX.PingAPI",typeof(MELDERIX.PingAPI)); 
ProtoBuf.PType.RegisterType("MELDERIX.PingReply",typeof(MELDERIX.PingReply)); 
ProtoBuf.PType.RegisterType("MELDERIX.UpdateSstokenAPI",typeof(MELDERIX.UpdateSstokenAPI)); 
ProtoBuf.PType.RegisterType("MELDERIX.UpdateSstokenReply",typeof(MELDERIX.UpdateSstokenReply)); 
ProtoBuf.PType.RegisterType("MELDERIX.LoginAPI",typeof(MELDERIX.LoginAPI)); 
ProtoBuf.PType.RegisterType("MELDERIX.LoginReply",typeof(MELDERIX.LoginReply)); 
ProtoBuf.PType.RegisterType("MELDERIX.EnterAPI",typeof(MELDERIX.EnterAPI)); 
ProtoBuf.PType.RegisterType("MELDERIX.EnterReply",typeof(MELDERIX.EnterReply)); 
ProtoBuf.PType.RegisterType("MELDERIX.LeaveAPI",typeof(MELDERIX.LeaveAPI)); 
ProtoBuf.PType.RegisterType("MELDERIX.LeaveReply",typeof(MELDERIX.LeaveReply)); 
ProtoBuf.PType.RegisterType("MELDERIX.ReadyAPI",typeof(MELDERIX.ReadyAPI)); 
ProtoBuf.PType.RegisterType("MELDERIX.ReadyReply",typeof(MELDERIX.ReadyReply)); 
ProtoBuf.PType.RegisterType("MELDERIX.StartAPI",typeof(MELDERIX.StartAPI)); 
ProtoBuf.PType.RegisterType("MELDERIX.StartReply",typeof(MELDERIX.StartReply)); 
ProtoBuf.PType.RegisterType("MELDERIX.SetReportGameExtrasAPI",typeof(MELDERIX.SetReportGameExtrasAPI)); 
ProtoBuf.PType.RegisterType("MELDERIX.SetReportGameExtrasReply",typeof(MELDERIX.SetReportGameExtrasReply)); 
ProtoBuf.PType.RegisterType("MELDERIX.LoadedAPI",typeof(MELDERIX.LoadedAPI)); 
ProtoBuf.PType.RegisterType("MELDERIX.LoadedReply",typeof(MELDERIX.LoadedReply)); 
ProtoBuf.PType.RegisterType("MELDERIX.KickoutAPI",typeof(MELDERIX.KickoutAPI)); 
ProtoBuf.PType.RegisterType("MELDERIX.KickoutReply",typeof(MELDERIX.KickoutReply)); 
ProtoBuf.PType.RegisterType("MELDERIX.ChangeCaptainAPI",typeof(MELDERIX.ChangeCaptainAPI)); 
ProtoBuf.PType.RegisterType("MELDERIX.ChangeCaptainReply",typeof(MELDERIX.ChangeCaptainReply)); 
ProtoBuf.PType.RegisterType("MELDERIX.EscapeAPI",typeof(MELDERIX.EscapeAPI)); 
ProtoBuf.PType.RegisterType("MELDERIX.EscapeReply",typeof(MELDERIX.EscapeReply)); 
ProtoBuf.PType.RegisterType("MELDERIX.DisbandAPI",typeof(MELDERIX.DisbandAPI)); 
ProtoBuf.PType.RegisterType("MELDERIX.DisbandReply",typeof(MELDERIX.DisbandReply)); 
ProtoBuf.PType.RegisterType("MELDERIX.ChangeSeatAPI",typeof(MELDERIX.ChangeSeatAPI)); 
ProtoBuf.PType.RegisterType("MELDERIX.ChangeSeatReply",typeof(MELDERIX.ChangeSeatReply)); 
ProtoBuf.PType.RegisterType("MELDERIX.Account",typeof(MELDERIX.Account)); 
ProtoBuf.PType.RegisterType("MELDERIX.Player",typeof(MELDERIX.Player)); 
ProtoBuf.PType.RegisterType("MELDERIX.OnPlayerLogin",typeof(MELDERIX.OnPlayerLogin)); 
ProtoBuf.PType.RegisterType("MELDERIX.OnUpdateAccountAttributes",typeof(MELDERIX.OnUpdateAccountAttributes)); 
ProtoBuf.PType.RegisterType("MELDERIX.OnPlayerEnter",typeof(MELDERIX.OnPlayerEnter)); 
ProtoBuf.PType.RegisterType("MELDERIX.OnPlayerLeave",typeof(MELDERIX.OnPlayerLeave)); 
ProtoBuf.PType.RegisterType("MELDERIX.OnPlayerReady",typeof(MELDERIX.OnPlayerReady)); 
ProtoBuf.PType.RegisterType("MELDERIX.OnChangeCaptain",typeof(MELDERIX.OnChangeCaptain)); 
ProtoBuf.PType.RegisterType("MELDERIX.OnPlayerEscape",typeof(MELDERIX.OnPlayerEscape)); 
ProtoBuf.PType.RegisterType("MELDERIX.OnPlayerChangeSeat",typeof(MELDERIX.OnPlayerChangeSeat)); 
ProtoBuf.PType.RegisterType("MELDERIX.SetManagedAPI",typeof(MELDERIX.SetManagedAPI)); 
ProtoBuf.PType.RegisterType("MELDERIX.SetManagedReply",typeof(MELDERIX.SetManagedReply)); 
ProtoBuf.PType.RegisterType("MELDERIX.OnPlayerSetManaged",typeof(MELDERIX.OnPlayerSetManaged)); 
ProtoBuf.PType.RegisterType("MELDERIX.SwitchModeAPI",typeof(MELDERIX.SwitchModeAPI)); 
ProtoBuf.PType.RegisterType("MELDERIX.SwitchModeReply",typeof(MELDERIX.SwitchModeReply)); 
ProtoBuf.PType.RegisterType("MELDERIX.OnPlayerSwitchMode",typeof(MELDERIX.OnPlayerSwitchMode)); 
ProtoBuf.PType.RegisterType("MELDERIX.GetAccountInfoAPI",typeof(MELDERIX.GetAccountInfoAPI)); 
ProtoBuf.PType.RegisterType("MELDERIX.GetAccountInfoReply",typeof(MELDERIX.GetAccountInfoReply)); 
ProtoBuf.PType.RegisterType("MELDERIX.Bot",typeof(MELDERIX.Bot)); 
ProtoBuf.PType.RegisterType("MELDERIX.JoinBotAPI",typeof(MELDERIX.JoinBotAPI)); 
ProtoBuf.PType.RegisterType("MELDERIX.JoinBotReply",typeof(MELDERIX.JoinBotReply)); 
ProtoBuf.PType.RegisterType("MELDERIX.CreateOrderAPI",typeof(MELDERIX.CreateOrderAPI)); 
ProtoBuf.PType.RegisterType("MELDERIX.CreateOrderReply",typeof(MELDERIX.CreateOrderReply)); 
ProtoBuf.PType.RegisterType("MELDERIX.Game",typeof(MELDERIX.Game)); 
ProtoBuf.PType.RegisterType("MELDERIX.OnGameStart",typeof(MELDERIX.OnGameStart)); 
ProtoBuf.PType.RegisterType("MELDERIX.Result",typeof(MELDERIX.Result)); 
ProtoBuf.PType.RegisterType("MELDERIX.OnGameFinish",typeof(MELDERIX.OnGameFinish)); 

// The two Nft types are registered last, after the message set, and are not checked by the
// early-return test.
ProtoBuf.PType.RegisterType("MELDERIX.NftData",typeof(MELDERIX.NftData)); 
ProtoBuf.PType.RegisterType("MELDERIX.NftPayload",typeof(MELDERIX.NftPayload)); 

// Like the opening message, this only reaches the console when the log level is 2 or higher.
MELDERIX.DebugTool.Log ("MELDERIX.CPP.InitEx begin...Initialize__1111");
}
}

namespace MELDERIX
{
    using Mirror;
    using ProtoBuf;
    using System.Collections.Generic;
    using UnityEngine;
    using DG.Tweening;


	/// <summary>
	/// Static logger that prefixes every message with "MELDERIX==&gt;" and sends it to Unity's
	/// Debug only when the shared level allows it.
	/// </summary>
	class DebugTool{
		/// <summary>
		/// Static byte that defaults to 0, so both Log and LogError stay silent until SetLogLevel
		/// raises it. It is shared by every caller in the process.
		/// </summary>
		static byte logLevel;


		/// <summary>
		/// Writes only when logLevel is 2 or more. At level 1 ordinary logs are dropped and errors
		/// still show.
		/// </summary>
		public static void Log(string logMsg){
			if(logLevel > 1){
				Debug.Log("MELDERIX=="+">"+logMsg);
			}
		}

		/// <summary>
		/// Writes at any level of 1 or more, so errors show at a lower threshold than Log. For
		/// example, at level 1 this prints and Log does not.
		/// </summary>
		public static void LogError(string logMsg){
			if(logLevel > 0){
				Debug.LogError ("MELDERIX=="+">"+logMsg);
			}
		}

		/// <summary>
		/// Any byte value is accepted; every value of 2 or more acts the same, and 0 turns all
		/// output off.
		/// </summary>
		public static void SetLogLevel(byte level){
			logLevel = level;
		}
	} 


/// <summary>
/// The static method references APIs with concrete argument types; the instance fields fix the
/// generic instantiations that are created.
/// </summary>
public class HotFixBindingVar{

 /// <summary>
 /// Runs top to bottom as one sequence of calls with no branches. Each call's arguments pick a
 /// specific overload or generic instantiation.
 /// </summary>
 public static void KeepBindings(){
// Loads an asset bundle from an empty byte array, then reads the manifest's bundle list and the
// dependencies of the bundle named by the empty string.
var xxx=AssetBundle.LoadFromMemory(new byte[]{});
var bbb = xxx.LoadAsset<AssetBundleManifest> ("AssetBundleManifest");
int kkk = bbb.GetAllAssetBundles().Length;
bbb.GetAllDependencies("");


          // A default TimeSpan is zero, so c is 0.
          System.TimeSpan t=new System.TimeSpan();
var c= t.Milliseconds;


var  XX= new UnityEngine.Video.VideoPlayer();
XX.url = "";
XX.Play();

               // Start and Dispose on a default recorder, followed by three category reads and
               // LastValue.
               var r = new Unity.Profiling.ProfilerRecorder();
               r.Start();
               r.Dispose();
               Unity.Profiling.ProfilerCategory t1 = Unity.Profiling.ProfilerCategory.Internal;
               Unity.Profiling.ProfilerCategory t2 = Unity.Profiling.ProfilerCategory.Memory;
               Unity.Profiling.ProfilerCategory t3 = Unity.Profiling.ProfilerCategory.Render;
               var s = r.LastValue;

              // Creates a recorder on the Memory category for the "Total Used Memory" counter with
              // capacity 1, kept alive across domain reloads.
              Unity.Profiling.ProfilerRecorder.StartNew(Unity.Profiling.ProfilerCategory.Memory, "Total Used Memory", 1, Unity.Profiling.ProfilerRecorderOptions.KeepAliveDuringDomainReload);


 // Each Parse receives an empty string and selects the single-string overload of int, long and
 // float.
 int.Parse("");
 long.Parse("");
float.Parse("");



// Enables the gyroscope and then reads each of its sensor properties.
Input.gyro.enabled=true;
Input.gyro.enabled = true;


var t4 = Input.gyro.gravity;
Vector3 t5 = Input.gyro.rotationRate;
Vector3 t6 = Input.gyro.rotationRateUnbiased;
Vector3 t7 = Input.gyro.userAcceleration;
Quaternion t13 = Input.gyro.attitude;
var t9 = Input.gyro.updateInterval;
// Writes back the value just read, so the update interval stays the same while the setter is still
// called.
Input.gyro.updateInterval = t9;

 // Fills scene-load parameters with no local physics and single-scene mode, then asks a default
 // Scene for its root objects.
 UnityEngine.SceneManagement.LoadSceneParameters ps = new UnityEngine.SceneManagement.LoadSceneParameters();
ps.localPhysicsMode = UnityEngine.SceneManagement.LocalPhysicsMode.None;
ps.loadSceneMode = UnityEngine.SceneManagement.LoadSceneMode.Single;
 UnityEngine.SceneManagement.Scene ps1 = new UnityEngine.SceneManagement.Scene();
var xx1= ps1.GetRootGameObjects();

 // The index queries use submesh 1 for the count and submesh 0 for the start and base vertex.
 var r1= new MeshRenderer();
 var mf = new MeshFilter();
 var xx2 = mf.sharedMesh;
var mesh = mf.mesh;
 mesh.GetIndexCount(1);
 mesh.GetIndexStart(0);
 mesh.GetBaseVertex(0);
 // Append buffer with count 1 and stride 1; the dispatch, draw, copy-count and SetData/GetData
 // calls below all reuse it.
 ComputeBuffer bufferWithArgs = new ComputeBuffer(1,1,ComputeBufferType.Append);
ComputeShader shader =null;
 var xx3= shader.FindKernel("");
 shader.SetBuffer(1,1, bufferWithArgs);
shader.SetInt(1,1);
shader.SetFloat(1,1);
shader.SetTexture(1,1,(Texture)null);
shader.SetVector(1,new Vector4());
 shader.SetMatrix(1,new Matrix4x4());
shader.SetConstantBuffer(1,bufferWithArgs,0,0);
// Dispatch takes the kernel index and three thread-group counts, each 1 here.
shader.Dispatch(1,1,1,1);
            ComputeBuffer.CopyCount(bufferWithArgs, bufferWithArgs, 0);
var sh = r1.sharedMaterial;
             sh = r1.material;
              sh.SetBuffer(1, bufferWithArgs);


// Uses the full overload: argument offset 0, no property block, shadows on, shadow receiving on,
// layer 0, no camera and blended light probes.
Graphics.DrawMeshInstancedIndirect(mesh, 1, sh, new Bounds(), bufferWithArgs, 0, null, UnityEngine.Rendering.ShadowCastingMode.On, true, 0, null, UnityEngine.Rendering.LightProbeUsage.BlendProbes);


    // The casts to int[] select the array overloads of SetData and GetData.
    bufferWithArgs.SetData((int[])null);

bufferWithArgs.GetData((int[])null);

bufferWithArgs.Release();

            bufferWithArgs.Dispose();
            bufferWithArgs.SetCounterValue(0);

List<Matrix4x4> matrix4X4S=new List<Matrix4x4>();
List<Vector2> vector2S=new List<Vector2>();
uint[] uinsx=new uint[5];
List<Vector4> vector4S=new List<Vector4>();
List<Vector3> vector3S=new List<Vector3>();
// Stride 64 is the size of one Matrix4x4, 16 floats of 4 bytes each, which fits the first SetData
// list below.
ComputeBuffer buffer=new ComputeBuffer(1, 64);

// Each list or array type selects a different generic SetData instantiation.
buffer.SetData(matrix4X4S);
buffer.SetData(vector2S);
buffer.SetData(vector4S);
buffer.SetData(vector3S);
buffer.SetData(uinsx);
// Copies the buffer's counter into itself at byte offset 1.
ComputeBuffer.CopyCount(buffer, buffer, 1);
var xxx9 = buffer.count;
var xx99= buffer.stride;



shader.DisableKeyword("");
// Both DispatchIndirect overloads appear, with and without the explicit uint offset, each taking a
// zero-size Append GraphicsBuffer.
shader.DispatchIndirect(1,new GraphicsBuffer(GraphicsBuffer.Target.Append,0,0),(uint)0);
 shader.DispatchIndirect(1,new GraphicsBuffer(GraphicsBuffer.Target.Append,0,0));
 shader.EnableKeyword("");


// SetConstantBuffer is called with an int id and with a string name, for a ComputeBuffer and then
// for a GraphicsBuffer.
shader.SetConstantBuffer(1,buffer,0,0);
shader.SetConstantBuffer("",buffer, 0, 0);

shader.SetConstantBuffer(1,new GraphicsBuffer(GraphicsBuffer.Target.Append,0,0), 0, 0);
shader.SetConstantBuffer("",new GraphicsBuffer(GraphicsBuffer.Target.Append,0,0), 0, 0);

// SetBuffer with a name and with an int id, first with a GraphicsBuffer and then with the
// ComputeBuffer.
shader.SetBuffer(1, "",new GraphicsBuffer(GraphicsBuffer.Target.Append,0,0));
shader.SetBuffer(1,1,new GraphicsBuffer(GraphicsBuffer.Target.Append,0,0));

shader.SetBuffer(1, "", buffer);
shader.SetBuffer(1, 1,buffer);

shader.SetFloat(1,1);
// These repeat SetFloat, SetInt, SetMatrix, SetTexture and SetVector with a string name alongside
// the int-id overloads.
shader.SetFloat("",1);

shader.SetInt("",1);
     
shader.SetInt(1,1);

shader.SetMatrix(1,new Matrix4x4());
shader.SetMatrix("",new Matrix4x4());
shader.SetTexture(1,1,new Texture2D(1,1));
shader.SetTexture(1,"",new Texture2D(1,1));
shader.SetVector(1,new Vector4());

     // An empty list's ToArray gives a zero-length array, so SetData receives no elements.
     List<AvatarInstanceInfo> list1 = new List<AvatarInstanceInfo>();
            ComputeBuffer bufferHandleColor = new ComputeBuffer(1, 1);
bufferHandleColor.SetData(list1.ToArray());
int[] arrr = new int[] { 1, 1 };
// SetInts takes the int array form with two values.
shader.SetInts(1, arrr);




// A new GameObject always has a Transform, so GetComponent<Transform> finds one. The DOTween
// shortcuts below run on that Transform.
GameObject gameObjectx = new GameObject();

var trans = gameObjectx.GetComponent<Transform>();
trans.DOMove(new Vector3(1,2 ,3),1,false);
trans.DOScale(new Vector3(1,2 ,3), 1);
trans.DOScaleY(3,1);
 trans.DOScale(3, 1);
  trans.DOPause();
trans.DOLocalMoveY(1, 10, false);
trans.DOLocalMoveY(1, 10, false);
 Vector3[] array3S = new Vector3[8];
// DOPath takes eight zeroed points, a duration of 0.1 seconds, linear path type, full 3D mode and
// a resolution of 10.
trans.DOPath(array3S,0.1f,PathType.Linear,PathMode.Full3D,10);
trans.DOMoveZ(1,1);
trans.DOLocalRotate(Vector3.one,0.1f);
trans.DORotate(Vector3.one,0.1f);
(trans as RectTransform).DOAnchorPosY(0.1f, 0.1f, false);
System.GC.Collect();
var xxxx=Time.fixedTime;
// The lambda captures the local kkk, so when it runs it writes 0 into the same variable the method
// declared earlier.
DG.Tweening.TweenCallback tweenCallback = () =>
{
kkk=0;
};

// Schedules the callback to run after a delay of 24.
DG.Tweening.DOVirtual.DelayedCall(24,tweenCallback);
(gameObjectx.GetComponent<TMPro.TextMeshPro>()).text="fasdfsf";

// A generic tween whose getter and setter work on localPosition. SetOptions(AxisConstraint.Y)
// limits it to the Y component, so only Y moves toward 1 over 1 second. SetTarget ties the tween
// to the Transform so it can be controlled by target.
DG.Tweening.DOTween.To(() =>
{
        return trans.localPosition;
}, (x) =>
{
        trans.localPosition = x;
}, new Vector3(0, 1, 0), 1).SetOptions(DG.Tweening.AxisConstraint.Y)
        .SetTarget(trans);
gameObjectx.GetType().GetArrayRank();


// The Vector3 converts implicitly to a Vector4 with w = 0 for the matrix product, and the result
// converts back. Under the identity matrix it stays (5, 5, 5).
Vector3 vector31=Matrix4x4.identity*new Vector3(5, 5, 5);


 // Reads device details from SystemInfo and turns each into a string.
 var xx99d= SystemInfo.graphicsDeviceName;
                string gpuType = SystemInfo.graphicsDeviceVersion;
                string phone = SystemInfo.deviceModel;
                string systemOS = SystemInfo.operatingSystem;
                // Converts megabytes to whole gigabytes, rounding up. For example, 3500 MB leaves
                // a remainder of 428, so the result is 3 + 1 = 4, while 4096 MB divides exactly
                // and also gives 4.
                int memory = SystemInfo.systemMemorySize % 1024 == 0
                        ? SystemInfo.systemMemorySize / 1024
                        : SystemInfo.systemMemorySize / 1024 + 1;
                string deviceMemory = memory.ToString();
                string cpuCores = SystemInfo.processorCount.ToString();
                string cpuFrequency = SystemInfo.processorFrequency.ToString();
                string cpuType = SystemInfo.processorType;

        // Pushing null and popping it leaves the stack empty, so Count is 0 and Contains(null)
        // returns false.
        Stack<ChatMsg> chatMsgStack = new Stack<ChatMsg>();
                ChatMsg t55 = null;
                chatMsgStack.Push(t55);
                chatMsgStack.Pop();
                var t56= chatMsgStack.Count;
                chatMsgStack.Contains(t55);


                // Looks up an encoding by name and encodes an empty string, which yields a
                // zero-length byte array.
                System.Text.Encoding cas = System.Text.Encoding.GetEncoding("gb2312");
               var dddd=  cas.GetBytes("");

                // Sets a named Vector4 property on a new property block.
                new MaterialPropertyBlock().SetVector("_MaskRange", new Vector4(-0.5f, 15.5f, 2f, 17f));


 }

/// <summary>
/// One Mirror SyncVar for each of the eleven element types, each created with that type's zero or
/// identity value.
/// </summary>
public SyncVar<int>  sv1=new SyncVar<int>(0);
public SyncVar<uint> sv2=new SyncVar<uint>(0);
public SyncVar<Vector3> sv3=new SyncVar<Vector3>(Vector3.zero);
public SyncVar<Vector2> sv4=new SyncVar<Vector2>(Vector2.zero);
public SyncVar<Quaternion> sv5=new SyncVar<Quaternion>(Quaternion.identity);
public SyncVar<string> sv6=new SyncVar<string>("");
public SyncVar<float> sv7=new SyncVar<float>(0f);
public SyncVar<double> sv8=new SyncVar<double>(0d);
public SyncVar<byte> sv9=new SyncVar<byte>(0);
public SyncVar<bool> sv10=new SyncVar<bool>(false);
public SyncVar<long> sv11=new SyncVar<long>(0);

/// <summary>
/// The List, Queue and Stack groups share one numbering scheme: suffix 1 through 11 stands for int,
/// uint, Vector3, Vector2, Quaternion, string, float, double, byte, bool and long.
/// </summary>
public System.Collections.Generic.List<int>  l1=new  List<int>();
public System.Collections.Generic.List<uint> l2=new  List<uint>();
public System.Collections.Generic.List<Vector3> l3=new  List<Vector3>();
public System.Collections.Generic.List<Vector2> l4=new  List<Vector2>();
public System.Collections.Generic.List<Quaternion> l5=new  List<Quaternion>();
public System.Collections.Generic.List<string> l6=new  List<string>();
public System.Collections.Generic.List<float> l7=new  List<float>();
public System.Collections.Generic.List<double> l8=new  List<double>();
public System.Collections.Generic.List<byte> l9=new  List<byte>();
public System.Collections.Generic.List<bool> l10=new  List<bool>();
public System.Collections.Generic.List<long> l11=new  List<long>();

public System.Collections.Generic.Queue<int>  q1=new  Queue<int>();
public System.Collections.Generic.Queue<uint> q2=new  Queue<uint>();
public System.Collections.Generic.Queue<Vector3> q3=new  Queue<Vector3>();
public System.Collections.Generic.Queue<Vector2> q4=new  Queue<Vector2>();
public System.Collections.Generic.Queue<Quaternion> q5=new  Queue<Quaternion>();
public System.Collections.Generic.Queue<string> q6=new  Queue<string>();
public System.Collections.Generic.Queue<float> q7=new  Queue<float>();
public System.Collections.Generic.Queue<double> q8=new  Queue<double>();
public System.Collections.Generic.Queue<byte> q9=new  Queue<byte>();
public System.Collections.Generic.Queue<bool> q10=new  Queue<bool>();
public System.Collections.Generic.Queue<long> q11=new  Queue<long>();

public System.Collections.Generic.Stack<int>  s1=new  Stack<int>();
public System.Collections.Generic.Stack<uint> s2=new  Stack<uint>();
public System.Collections.Generic.Stack<Vector3> s3=new  Stack<Vector3>();
public System.Collections.Generic.Stack<Vector2> s4=new  Stack<Vector2>();
public System.Collections.Generic.Stack<Quaternion> s5=new  Stack<Quaternion>();
public System.Collections.Generic.Stack<string> s6=new  Stack<string>();
public System.Collections.Generic.Stack<float> s7=new  Stack<float>();
public System.Collections.Generic.Stack<double> s8=new  Stack<double>();
public System.Collections.Generic.Stack<byte> s9=new  Stack<byte>();
public System.Collections.Generic.Stack<bool> s10=new  Stack<bool>();
public System.Collections.Generic.Stack<long> s11=new  Stack<long>();

/// <summary>
/// The dictionaries keyed by int use the value order above. The bool and long values break the
/// numbering and take the suffixes b and l instead.
/// </summary>
public System.Collections.Generic.Dictionary<int,int>  d11=new  Dictionary<int,int>();
public System.Collections.Generic.Dictionary<int,uint>  d12=new  Dictionary<int,uint>();
public System.Collections.Generic.Dictionary<int,Vector3>  d13=new  Dictionary<int,Vector3>();
public System.Collections.Generic.Dictionary<int,Vector2>  d14=new  Dictionary<int,Vector2>();
public System.Collections.Generic.Dictionary<int,Quaternion>  d15=new  Dictionary<int,Quaternion>();
public System.Collections.Generic.Dictionary<int,string>  d16=new  Dictionary<int,string>();
public System.Collections.Generic.Dictionary<int,float>  d17=new  Dictionary<int,float>();
public System.Collections.Generic.Dictionary<int,double>  d18=new  Dictionary<int,double>();
public System.Collections.Generic.Dictionary<int,byte>  d19=new  Dictionary<int,byte>();
public System.Collections.Generic.Dictionary<int,bool>  dib=new  Dictionary<int,bool>();
public System.Collections.Generic.Dictionary<int,long>  dil=new  Dictionary<int,long>();


/// <summary>
/// Same value order as above, keyed by uint; the prefix d2 or du marks the uint key.
/// </summary>
public System.Collections.Generic.Dictionary<uint,int>  d21=new  Dictionary<uint,int>();
public System.Collections.Generic.Dictionary<uint,uint>  d22=new  Dictionary<uint,uint>();
public System.Collections.Generic.Dictionary<uint,Vector3>  d23=new  Dictionary<uint,Vector3>();
public System.Collections.Generic.Dictionary<uint,Vector2>  d24=new  Dictionary<uint,Vector2>();
public System.Collections.Generic.Dictionary<uint,Quaternion>  d25=new  Dictionary<uint,Quaternion>();
public System.Collections.Generic.Dictionary<uint,string>  d26=new  Dictionary<uint,string>();
public System.Collections.Generic.Dictionary<uint,float>  d27=new  Dictionary<uint,float>();
public System.Collections.Generic.Dictionary<uint,double>  d28=new  Dictionary<uint,double>();
public System.Collections.Generic.Dictionary<uint,byte>  d29=new  Dictionary<uint,byte>();
public System.Collections.Generic.Dictionary<uint,bool>  dub=new  Dictionary<uint,bool>();
public System.Collections.Generic.Dictionary<uint,long>  dul=new  Dictionary<uint,long>();

/// <summary>
/// Same value order as above, keyed by string; the prefix d3 or ds marks the string key.
/// </summary>
public System.Collections.Generic.Dictionary<string,int>  d31=new  Dictionary<string,int>();
public System.Collections.Generic.Dictionary<string,uint>  d32=new  Dictionary<string,uint>();
public System.Collections.Generic.Dictionary<string,Vector3>  d33=new  Dictionary<string,Vector3>();
public System.Collections.Generic.Dictionary<string,Vector2>  d34=new  Dictionary<string,Vector2>();
public System.Collections.Generic.Dictionary<string,Quaternion>  d35=new  Dictionary<string,Quaternion>();
public System.Collections.Generic.Dictionary<string,string>  d36=new  Dictionary<string,string>();
public System.Collections.Generic.Dictionary<string,float>  d37=new  Dictionary<string,float>();
public System.Collections.Generic.Dictionary<string,double>  d38=new  Dictionary<string,double>();
public System.Collections.Generic.Dictionary<string,byte>  d39=new  Dictionary<string,byte>();
public System.Collections.Generic.Dictionary<string,bool>  dsb=new  Dictionary<string,bool>();
public System.Collections.Generic.Dictionary<string,long>  dsl=new  Dictionary<string,long>();

/// <summary>
/// Same value order as above, keyed by long; the prefix d4 or dl marks the long key.
/// </summary>
public System.Collections.Generic.Dictionary<long,int>  d41=new  Dictionary<long,int>();
public System.Collections.Generic.Dictionary<long,uint>  d42=new  Dictionary<long,uint>();
public System.Collections.Generic.Dictionary<long,Vector3>  d43=new  Dictionary<long,Vector3>();
public System.Collections.Generic.Dictionary<long,Vector2>  d44=new  Dictionary<long,Vector2>();
public System.Collections.Generic.Dictionary<long,Quaternion>  d45=new  Dictionary<long,Quaternion>();
public System.Collections.Generic.Dictionary<long,string>  d46=new  Dictionary<long,string>();
public System.Collections.Generic.Dictionary<long,float>  d47=new  Dictionary<long,float>();
public System.Collections.Generic.Dictionary<long,double>  d48=new  Dictionary<long,double>();
public System.Collections.Generic.Dictionary<long,byte>  d49=new  Dictionary<long,byte>();
public System.Collections.Generic.Dictionary<long,bool>  dlb=new  Dictionary<long,bool>();
public System.Collections.Generic.Dictionary<long,long>  dll=new  Dictionary<long,long>();
}
}
