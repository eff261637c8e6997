/*
 * Forwards game audio requests to the host app as JSON status messages through
 * MelderixMGSDKBridge.NotifyAppChangeGameStatus, instead of playing sound locally. Init must run
 * first, because it stores the BaseCpp whose MelderixMGSDK the play and stop methods query. Those
 * four methods send a message only when GetGameSoundControl returns 1, and their bool reports
 * whether they sent one. The hide and open methods send a state flag with no such check.
 * oldMusicName and oldUrl carry the current track from one PlayMusic call to the next.
 */
using System;
using UnityEngine;
using LitJson;
using Mirror;
using UnityEngine.SceneManagement;

namespace MELDERIX
{
    class BaseAudioManager
    {
        /// <summary>
        /// Set by Init. It is used by PlayMusic, StopMusic, PlaySound, StopSound and
        /// GetGameSoundVolume, but not by the hide and open methods.
        /// </summary>
        protected BaseCpp _baseCpp;
        /// <summary>
        /// Name and url of the track last started by PlayMusic. Both stay null until the first such
        /// call, so that call's stop message carries a null name and url.
        /// </summary>
        protected String oldMusicName;
        protected String oldUrl;
        /// <summary>
        /// Wraps the list under a "list" key and sends it once as the sound-list status; the list
        /// itself is passed through unchanged.
        /// </summary>
        public virtual void Init(JsonData soundList, BaseCpp baseCpp)
        {
            _baseCpp = baseCpp;
            JsonData postParam = new JsonData();
            postParam["list"] = soundList;

            DebugTool.Log("MELDERIX.BaseAudioManager.Init soundList:" + soundList.ToJson());
            MelderixMGSDKBridge.NotifyAppChangeGameStatus(BaseConst.Event.Sdk.MG2APP_GAME_STATUS_LIST.mg_common_game_sound_list, postParam);
        }

        //播放背景音乐
        public virtual bool PlayMusic(string name, bool isLoop, string type, string url)
        {
            DebugTool.Log("MELDERIX.CPP.BaseAudioManager.PlayMusic 1");
            // With any value other than 1, nothing is sent and the method returns false.
            if (_baseCpp.MelderixMGSDK.GetGameSoundControl() == 1)//自定义声音控制
            {
                DebugTool.Log("MELDERIX.CPP.BaseAudioManager.PlayMusic 2");
                // Two messages go out in order: a stop for the previous track, then a play for the
                // new one. Example: after PlayMusic("a", .., "u1"), calling PlayMusic("b", ..,
                // "u2") sends isPlay false for a/u1, then isPlay true for b/u2, and leaves
                // oldMusicName "b" and oldUrl "u2". The stop message uses the new call's type, not
                // the previous one's.
                JsonData postParam = new JsonData();
                postParam["isPlay"] = false;
                postParam["name"] = oldMusicName;
                postParam["times"] = 0;
                postParam["url"] = oldUrl;
                postParam["type"] = type;
                MelderixMGSDKBridge.NotifyAppChangeGameStatus(BaseConst.Event.Sdk.MG2APP_GAME_STATUS_LIST.mg_common_game_sound, postParam);
                // NotifyAppChangeGameStatus has already serialized the first payload to a string,
                // so clearing and refilling the same object does not change the message already
                // sent.
                postParam.Clear();
                postParam["isPlay"] = true;
                postParam["name"] = name;
                postParam["times"] = 0;
                postParam["url"] = url;
                postParam["type"] = type;
                MelderixMGSDKBridge.NotifyAppChangeGameStatus(BaseConst.Event.Sdk.MG2APP_GAME_STATUS_LIST.mg_common_game_sound, postParam);

                oldMusicName = name;
                oldUrl = url;
                return true;
            }
            return false;
        }
        //关闭背景音乐
        public virtual bool StopMusic(string name, bool isLoop, string type, string url)
        {
            DebugTool.Log("MELDERIX.CPP.BaseAudioManager.StopMusic 1");
            if (_baseCpp.MelderixMGSDK.GetGameSoundControl() == 1)//自定义声音控制
            {
                DebugTool.Log("MELDERIX.CPP.StopMusic 2");
                JsonData postParam = new JsonData();
                // Uses the name and url passed in, not oldMusicName and oldUrl, and does not
                // update them; StopSound behaves the same way.
                postParam["isPlay"] = false;
                postParam["name"] = name;
                postParam["times"] = 0;
                postParam["url"] = url;
                postParam["type"] = type;
                MelderixMGSDKBridge.NotifyAppChangeGameStatus(BaseConst.Event.Sdk.MG2APP_GAME_STATUS_LIST.mg_common_game_sound, postParam);
                return true;
            }
            return false;
        }

        //播放声效
        public virtual bool PlaySound(string name, bool isLoop, string type, string url)
        {
            DebugTool.Log("MELDERIX.CPP.BaseAudioManager.PlaySound 1");
            if (_baseCpp.MelderixMGSDK.GetGameSoundControl() == 1)//自定义声音控制
            {
                DebugTool.Log("MELDERIX.CPP.PlaySound 2");
                JsonData postParam = new JsonData();
                postParam["isPlay"] = true;
                postParam["name"] = name;
                // times is 1 only for a sound-effect start; music starts and every stop message
                // use 0.
                postParam["times"] = 1;
                postParam["url"] = url;
                postParam["type"] = type;
                MelderixMGSDKBridge.NotifyAppChangeGameStatus(BaseConst.Event.Sdk.MG2APP_GAME_STATUS_LIST.mg_common_game_sound, postParam);
                return true;
            }
            return false;
        }
        //关闭声效
        public virtual bool StopSound(string name, bool isLoop, string type, string url)
        {
            DebugTool.Log("MELDERIX.CPP.BaseAudioManager.StopSound 1");
            if (_baseCpp.MelderixMGSDK.GetGameSoundControl() == 1)//自定义声音控制
            {
                DebugTool.Log("MELDERIX.CPP.StopSound 2");
                JsonData postParam = new JsonData();
                postParam["isPlay"] = false;
                postParam["name"] = name;
                postParam["times"] = 0;
                postParam["url"] = url;
                postParam["type"] = type;
                MelderixMGSDKBridge.NotifyAppChangeGameStatus(BaseConst.Event.Sdk.MG2APP_GAME_STATUS_LIST.mg_common_game_sound, postParam);
                return true;
            }
            return false;
        }

        //隐藏背景音乐
        public virtual bool HideMusic()
        {
            DebugTool.Log("MELDERIX.CPP.BaseAudioManager.HideMusic 1");
            JsonData postParam = new JsonData();
            // Sends the background-music state flag; the method returns false in every case.
            postParam["state"] = false;
            MelderixMGSDKBridge.NotifyAppChangeGameStatus(BaseConst.Event.Sdk.MG2APP_GAME_STATUS_LIST.mg_common_game_bg_music_state, postParam);
            return false;
        }
        //打开背景音乐
        public virtual bool OpenMusic()
        {
            DebugTool.Log("MELDERIX.CPP.BaseAudioManager.OpenMusic 1");
            JsonData postParam = new JsonData();
            postParam["state"] = true;   
            MelderixMGSDKBridge.NotifyAppChangeGameStatus(BaseConst.Event.Sdk.MG2APP_GAME_STATUS_LIST.mg_common_game_bg_music_state, postParam);
            return false;
        }
        //隐藏音效
        public virtual bool HideSound()
        {
            DebugTool.Log("MELDERIX.CPP.BaseAudioManager.HideSound 1");
            JsonData postParam = new JsonData();
            // HideSound and OpenSound send the same payload shape as the music pair, but under the
            // separate sound-effect state event.
            postParam["state"] = false;
            MelderixMGSDKBridge.NotifyAppChangeGameStatus(BaseConst.Event.Sdk.MG2APP_GAME_STATUS_LIST.mg_common_game_sound_state, postParam);
            return false;
        }
        //打开音效
        public virtual bool OpenSound()
        {
            DebugTool.Log("MELDERIX.CPP.BaseAudioManager.OpenSound 1");
            JsonData postParam = new JsonData();
            postParam["state"] = true;
            MelderixMGSDKBridge.NotifyAppChangeGameStatus(BaseConst.Event.Sdk.MG2APP_GAME_STATUS_LIST.mg_common_game_sound_state, postParam);
            return false;
        }

        public int GetGameSoundVolume()
        {
            DebugTool.Log("MELDERIX.CPP.BaseAudioManager.GetGameSoundVolume 1");
            // Reads the value through BaseCpp's SDK wrapper on every call, without caching it.
            return _baseCpp.MelderixMGSDK.GetGameSoundVolume();
        }
    }
}
