/*
 * Holds the SDK bridge and exposes it, with a player manager, to game code. Init must run first:
 * off the mini-game platform it copies three test settings from its params into static fields, and
 * it creates and starts the bridge once. ReLogin, the view-config lookups, the UI-config merge and
 * the game-mode query all go through that bridge. ReLogin also refreshes curLanguage, which
 * GetMelderixLanguage returns.
 */
using System.Threading.Tasks;
using LitJson;
using MELDERIX.Util;

namespace MELDERIX
{
    public class BaseCpp
    {
        protected BasePlayerManager playerManager;
        protected MelderixMGSDKBridge melderixMGSDK;
        /// <summary>
        /// Stays null until a ReLogin call has completed, and GetMelderixLanguage hands it back
        /// unchanged, so callers can get null before that.
        /// </summary>
        public string curLanguage = null;

        public MelderixMGSDKBridge MelderixMGSDK {
            get{
                return melderixMGSDK;
            }
        }

        public BasePlayerManager PlayerManager {
            get{
                return playerManager;
            }
        }

        /// <summary>
        /// Only Init assigns these, and only when not running as a mini-game; on the mini-game
        /// platform they keep whatever value they already had.
        /// </summary>
        public static string testLoginUrl = null;//jwt登录地址
        public static string tcploginurl = null;//tcp登录地址
        public static string testMgId = null;

        public void Init(JsonData _params)
        {
            // On the mini-game platform none of these three keys are read, so _params there does
            // not need them.
            if(!PlatformUtil.IsMiniGame())
            {
                testLoginUrl = (string)_params["test_login_url"];
                tcploginurl = (string)_params["tcp_login_url"];
                testMgId = (string)_params["mg_id"];
            }
            

            // A second Init keeps the first bridge and does not run InitSdk again, but the test
            // fields above are reassigned on every call.
            if (melderixMGSDK == null)
            {
                melderixMGSDK = new MelderixMGSDKBridge();
                melderixMGSDK.InitSdk();
            }
        }

        /// <summary>
        /// 断线重连后,重新设置游戏信息
        /// </summary>
        public virtual async Task<JsonData> ReLogin()
        {
            // The language is copied before returning, so once the await completes
            // GetMelderixLanguage already matches the returned info.
            var gameInfo = await melderixMGSDK.GetSDKInfo();
            curLanguage = (string)gameInfo["language"];
            return gameInfo;
        }

        public JsonData GetViewConfigItem(string itemName)
        {
            // Off the mini-game platform the result is always null, the same as for an absent key,
            // so callers cannot tell the two cases apart.
            if(!PlatformUtil.IsMiniGame()){
                return null;
            }
            JsonData viewConfigData = melderixMGSDK.GetViewConfig();
            if (viewConfigData != null && viewConfigData.Keys.Contains(itemName)){
                JsonData cfg = viewConfigData[itemName];
                // A key that is present but holds null is logged as an error and still returned as
                // null.
                if(cfg == null)
                {
                    DebugTool.LogError("MELDERIX.BaseCpp.GetViewConfigItem,when key is " + itemName + "and value is null!");
                }
                return cfg;
            }
            return null;
        }

        public void SetMelderixUIConfig(JsonData uiConfig)
        {
            // Only keys the ui config does not already have, or has as null, are filled in; values
            // already there win. gameConfig must already have a "ui" node.
            foreach(string keyName in uiConfig.Keys)
            {
                // Example: ui holds {"a":1,"b":null} and uiConfig is {"a":2,"b":3,"c":4}; a stays
                // 1, b becomes 3 and c is added as 4.
                if(!this.melderixMGSDK.gameConfig["ui"].Keys.Contains(keyName) || this.melderixMGSDK.gameConfig["ui"][keyName] == null)
                {
                    this.melderixMGSDK.gameConfig["ui"][keyName]= uiConfig[keyName];
                }
            }
        }

        /// <summary>
        /// Because the method is async void, the caller gets no task to await, and callBack runs
        /// later, when the bridge's info arrives; a null callBack just drops the data.
        /// </summary>
        protected async void getGameViewInfo(System.Action<JsonData> callBack)
        {
            var data = await melderixMGSDK.GetGameViewInfo();
            if(callBack!= null)
            {
                callBack(data);
            }
        }

        #region 游戏内埋点日志

        public void MGLog(JsonData data,string state)
        {
            MelderixMGSDKBridge.MGLog(data,state);
        }

        public string GetMelderixLanguage()
        {
            return curLanguage;
        }

        public int GetGameMode()
        {
            return (int)melderixMGSDK.GetGameMode();
        }

        public bool CheckViewConfigStatus(string nodeName)
        {
            // Unlike GetViewConfigItem, there is no mini-game platform check here. The result is
            // true only when the node exists, is not null, has a "custom" key, and that value is
            // true; every other case gives false.
            JsonData viewConfigData = melderixMGSDK.GetViewConfig();
            if (viewConfigData != null && viewConfigData.Keys.Contains(nodeName)){
                var viewConfigItem = viewConfigData[nodeName];
                if(viewConfigItem != null && viewConfigItem.Keys.Contains("custom") && (bool)viewConfigItem["custom"])
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
