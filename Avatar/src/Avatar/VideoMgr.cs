/*
 * Drives a scene video player and the background image behind it. Init finds both objects under
 * GameRoot/Canvas and hooks the player's prepare and error events, so it must run before PlayVideo
 * and before anything touches the background. PlayVideo starts an asynchronous prepare;
 * OnVideoPrepared then starts playback and hides the background half a second later, so the image
 * covers the screen until the video is showing. The _videoReady flag is shared by PlayVideo and
 * both event handlers so that only one prepare runs at a time. Dispose detaches the handlers.
 */
using Framework;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Avatar
{
    public class VideoMgr : Singleton<VideoMgr>
    {
        /// <summary>
        /// Starts true so the first PlayVideo is accepted; false means a prepare is in flight.
        /// </summary>
        private bool _videoReady = true;
        private VideoPlayer _videoPlayer;
        private Image _backGround;

        public void Init()
        {
            DebugMgr.Instance.Log("VideoMgr Init", "AVATAR");

            _videoPlayer = GameObject.Find("GameRoot/Canvas/VideoPlayer").GetComponent<VideoPlayer>();
            _backGround = GameObject.Find("GameRoot/Canvas/BackgroundImg/Background").GetComponent<Image>();

            if (_videoPlayer != null)
            {
                _videoPlayer.prepareCompleted += OnVideoPrepared;
                _videoPlayer.errorReceived += OnVideoError;
                _videoPlayer.targetCamera = Camera.main;
            }
        }


        public void PlayVideo(string url)
        {
            // A call made while an earlier URL is still preparing is dropped, not queued.
            if (!_videoReady)
                return;

            _videoReady = false;

            if (_videoPlayer != null)
            {
                _videoPlayer.url = url;
                _videoPlayer.Prepare();
            }
        }

        public void SetBackGround(string url, Action act = null, string path = "")
        {
            DebugMgr.Instance.Log("SetBackGround :" + url, "AVATAR");
            UIMgr.Instance.SetImgByUrl(url, _backGround, act, path, true);
        }

        public void SetInitBackGround()
        {
            // Loads the bundled default sprite asynchronously; the callback sets it, shows the
            // image and closes the loading screen.
            AssetBundleMgr.Instance.LoadResAsync<Sprite>("texture/background2", "background2", (_obj) =>
            {
                _backGround.sprite = _obj;
                // LoadBackgroundFinish is reported only when the room allows the loading screen to
                // close, but CloseMelderixLoading below is always called.
                if(GameRoomMgr.Instance.IsCanCloseMelderixLoad)
                {
                    GameRoomMgr.Instance.LoadBackgroundFinish();
                }
                ShowBackgroundImage(true);
                GameRoomMgr.Instance.CloseMelderixLoading();
            });
        }

        public void ShowBackgroundImage(bool active)
        {
            if (_backGround != null)
            {
                _backGround.enabled = active;
            }
        }

        private void OnVideoPrepared(VideoPlayer source)
        {
            DebugMgr.Instance.Log("OnVideoPrepared", "AVATAR");
            source.Pause();
            source.Play();
            _videoReady = true;
            // Hiding is delayed by 0.5 seconds, so the background stays visible for half a second
            // after playback starts.
            CoroutineHelper.instance.DoFunc("DelayCloseBackgroundImage", DelayCloseBackgroundImage(), false);
        }

        private void OnVideoError(VideoPlayer source, string message)
        {
            DebugMgr.Instance.Log("OnVideoError " + message, "AVATAR");
            // A failed prepare ends the pending one too, so the next PlayVideo is accepted.
            _videoReady = true;
        }

        private IEnumerator DelayCloseBackgroundImage()
        {
            yield return new WaitForSeconds(0.5f);
            ShowBackgroundImage(false);
        }

        /// <summary>
        /// Only unhooks the events; the player and background references are kept.
        /// </summary>
        public void Dispose()
        {
            if (_videoPlayer != null)
            {
                _videoPlayer.prepareCompleted -= OnVideoPrepared;
                _videoPlayer.errorReceived -= OnVideoError;
            }
        }
    }
}
