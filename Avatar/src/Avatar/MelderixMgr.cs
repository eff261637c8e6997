/*
 * Links the Unity side to the host's native SDK layer through MELDERIX.CPP and MelderixMGSDKBridge. Init
 * stores the streaming-assets and persistent paths that FileUtils depends on, then sends the
 * configuration to the native side. The native side answers through InitCallBack. Only on success
 * does that callback hook the native events and start GameMgr. Loading progress is tracked as a
 * step counter and a percent, and every change is sent to the host as an
 * mg_common_game_load_percent message. CloseLoading sends 100% and tells the platform the game is
 * loaded and started.
 */
using System;
using MELDERIX;
using UnityEngine;
using Melderix.MelderixMGSDK;
using LitJson;

namespace Avatar
{
	/// <summary>
	/// SUD管理类
	/// </summary>
	public class MelderixMgr : Singleton<MelderixMgr>
	{
		private const string MgId = "YOUR_MG_ID";
		private const string GameNotifyUrl = "https://fat-game.example/sudcpp";
		private const string GameGatewayUrl = "127.0.0.1:5555";
		private const string TestLoginUrl = "https://fat-game.example";
		private const string Testtcploginurl = "fat-tcp.example:9001";

        /// <summary>
        /// Cpp 的 GameFiles 路径
        /// </summary>
        private string _melderixGamePath = "";
        /// <summary>
        /// Cpp 的 PersistentDataPath 路径
        /// </summary>
        private string _persistentDataPath = "";
		/// <summary>
		/// One instance is reused for every progress report, and each report overwrites its step,
		/// percent, desc and code keys.
		/// </summary>
		private JsonData stepData = new JsonData();

		/// <summary>
		/// 关注渠道事件回调
		/// 相应channel请求 OnChangeSdkState
		/// </summary>
		public Action<string, JsonData> ChannelEvent;

		/// <summary>
		/// Cpp 的 GameFiles 路径 - 从 Cpp 获取CallBack返回的值
		/// </summary>
		public string MelderixGamePath => _melderixGamePath;

		/// <summary>
		/// Cpp 的 PersistentDataPath 路径
		/// </summary>
		public string PersistentDataPath => _persistentDataPath;

		/// <summary>
		/// 加载展示的阶段
		/// </summary>
		private int loadingStep = 0;
		/// <summary>
		/// 加载展示的百分比
		/// </summary>
		private int loadingPercent = 0;
		/// <summary>
		/// 加载显示的描述
		/// </summary>
		private string loadingProgressDesc = "";

		/// <summary>
		/// 初始化
		/// </summary>
		/// <param name="paramsJson"></param>
		public void Init(string paramsJson)
		{
            // 含有传给Unity的参数
			JsonData paramsObj = JsonMapper.ToObject(paramsJson);
            // 设置Cpp GameFiles路径
			_melderixGamePath = Application.streamingAssetsPath;

            // 设置Cpp PersistentDataPath路径
            _persistentDataPath = Application.persistentDataPath;
            
            // Both paths are set above before this, because game_path needs _melderixGamePath and
            // FileUtils needs PersistentDataPath.
            JsonData initData = new JsonData();
			initData["mg_id"] = MgId;
			initData["game_notify_url"] = GameNotifyUrl;
            initData["game_gateway_url"] = GameGatewayUrl;
            initData["test_login_url"] = TestLoginUrl;
            initData["tcp_login_url"] = Testtcploginurl;
			initData["game_path"] = _melderixGamePath;
			
			// 调用Cpp端初始化方法，这个方法cpp端处理完之后，cpp会回传memory route，action，还有token，还有一些回调函数，让Unity初始化使用
			MELDERIX.CPP.Init(initData, InitCallBack);

			// Pause notifications are accepted but do nothing.
			MELDERIX.CPP.OnPauseGame = () => { };
		}
		
		/// <summary>
		/// 初始化完成
		/// </summary>
		public void InitCallBack(bool isSuccess)
		{
			//加载成功执行后续逻辑
			if (isSuccess)
			{
				Debug.Log("[Avatar]: InitCallBack");
                // Runs only on success, and a failed init stops here silently. The order is an
                // initial progress report with step 0 and percent 0, then event hooks, then
                // GameMgr.
                UpdateLoadingProgress();
				InitSudcppEvents();
				GameMgr.GetInstance().Init();
			}
		}

		#region Cpp监听方法注入


		/// <summary>
		/// 初始化CPP事件监听
		/// </summary>
		public void InitSudcppEvents()
		{
            //从 native 发送的指定 message 消息给游戏端 预览游戏的 buffer
            MELDERIX.CPP.OnChangeSdkState = OnChangeSdkState;			
			MelderixMGSDK.setOnResumeGame(OnResumeGame);
		}


        

        /// <summary>
        /// 重启游戏时调用，游戏需要在这里更新用户信息，与其他信息
        /// </summary>
        /// <param name="str"></param>
        private void OnResumeGame(string str)
        {
            DebugMgr.GetInstance().Log("OnResumeGame  => " + str,"AVATAR");
            // The resume is forwarded as onResumeGame with no payload, and listeners refresh their
            // own state.
            EventMgr.GetInstance().Emit(EventConst.onResumeGame,null);
        }

		/// <summary>
		/// Passes the state and data unchanged to ChannelEvent subscribers. If there are none,
		/// nothing happens.
		/// </summary>
		private void OnChangeSdkState(string state, JsonData data)
		{
            
            //通知到渠道
			ChannelEvent?.Invoke(state, data);

		}

		#endregion


		#region 解决安全区域问题

		/// <summary>
		/// Stays null until the GetGameViewInfo callback has run.
		/// </summary>
		public JsonData safeAreaConfig = null;
		/// <summary>
		/// 获取游戏显示安全区域
		/// </summary>
		public void GetGameViewInfo()
		{
			//调用cpp方法
			MELDERIX.CPP.GetGameViewInfo((config) =>
            {
                // The config is stored before the event is emitted, so a listener that calls
                // GetSafeAreaConfig reads the new value.
                safeAreaConfig = config;
                //触发事件
				EventMgr.GetInstance().Emit(EventConst.mgGameViewInfoCallback, null);
            });

		}

		/// <summary>
		/// 获取游戏显示的安全区域
		/// </summary>
		/// <returns></returns>
		public JsonData GetSafeAreaConfig()
		{
			return safeAreaConfig;
		}

		#endregion



		/// <summary>
		/// 下一阶段
		/// </summary>
        public void NextStep(float progress = 0f)
        {
            // Every call adds one step. The percent is truncated, so 0.456 gives 45 and 0.999
            // gives 99.
            loadingStep++;
            loadingPercent = (int)(progress * 100);
			UpdateLoadingProgress();
        }

        /// <summary>
        /// 关闭Loading界面
        /// </summary>
        public void CloseLoading()
        {
            // The order is the 100% report first, then load completed, then game started.
            loadingPercent = 100;
            UpdateLoadingProgress();
			MelderixMGSDKBridge.NotifyGameLoadCompleted();
            // 根据 github 文档描述：在加载完成之后，需要立即调用这个函数，用来告诉平台，游戏已经开始，现在是可交互状态。
            MelderixMGSDKBridge.NotifyGameStarted();
            DebugMgr.GetInstance().RecordCostTime();
        }

        /// <summary>
        /// 分块加载，下一阶段
        /// </summary>
		private System.Collections.IEnumerator NextStepCoroutine(float progress)
        {
            // Does the same as NextStep, but as a coroutine that yields one frame after reporting.
            loadingStep++;
            loadingPercent = (int)(progress * 100);
			UpdateLoadingProgress();
            yield return null;
        }

        /// <summary>
        /// 分块加载，关闭Loading界面
        /// </summary>
		private System.Collections.IEnumerator CloseLoadingCoroutine() {
            loadingPercent = 100;
			UpdateLoadingProgress();
            // Waits one second after reporting 100% before notifying the platform.
            yield return new WaitForSeconds(1);
            MelderixMGSDKBridge.NotifyGameLoadCompleted();
            // 根据 github 文档描述：在加载完成之后，需要立即调用这个函数，用来告诉平台，游戏已经开始，现在是可交互状态。
            MelderixMGSDKBridge.NotifyGameStarted();
            DebugMgr.GetInstance().RecordCostTime();
		}
		
		
		/// <summary>
		/// 更新加载进度，添加描述
		/// </summary>
		private void UpdateLoadingProgress()
		{
			stepData["step"] = loadingStep;
			stepData["percent"] = loadingPercent;
			stepData["desc"] = loadingProgressDesc + " Completed";
			// Code 0 is always sent with each progress report.
			stepData["code"] = 0;
			SendNativeMessage("mg_common_game_load_percent", stepData);
		}

		/// <summary>
		/// 进度条
		/// </summary>
		/// <param name="progressValue"></param>
		public void UpdateLoadingProgress(int progressValue)
		{
			// ProgressUtil turns the stage value into a 0 to 1 fraction, and NextStep then counts
			// it as one more step.
			float progress = ProgressUtil.GetProgressValue(progressValue);
			NextStep(progress);
		}
		
#region 发送

		
		/// <summary>
		/// 发送消息通知
		/// </summary>
		/// <param name="eventName">事件名</param>
		/// <param name="data">json内容</param>
		/// <param name="callback">回调</param>
		public void SendNativeMessage(string eventName, JsonData data = null, Action<Boolean, string> callback = null)
		{
			if (data == null)
			{
				// Null data is replaced by a string JsonData, so the native call never gets null.
				data = "";

			}
			
			DebugMgr.GetInstance().Log("SendNativeMessage eventName:" + eventName,"AVATAR");
			MELDERIX.CPP.NotifyAppChangeGameStatus(eventName, data, callback);
		}
		
		/// <summary>
		/// 发送错误信息
		/// </summary>
		/// <param name="errorCode">错误码</param>
		/// <param name="message">错误信息</param>
		public void SendTemplateErrorMessage(int errorCode,string message)
		{
			JsonData errorInfo = new JsonData();
			errorInfo["message"] = message;
			errorInfo["error_code"] = errorCode;
			// Sends the event "dummy_default_error" with the keys message and error_code.
			MelderixMgr.GetInstance().SendNativeMessage("dummy_default_error", errorInfo);
		}

		#endregion
		
		/// <summary>
		/// 释放资源
		/// </summary>
		public void Dispose()
		{
			// service close
			GameMgr.GetInstance().Dispose();
			// GameMgr is shut down before the native SDK layer.
			MELDERIX.CPP.Dispose();
		}
	}
}
