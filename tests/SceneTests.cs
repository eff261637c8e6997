// From the scene handshake to a running scene: asset copy, Main scene and views, and the jobs every scene shares.
using System.IO;
using System.Linq;
using Avatar;
using Xunit;

namespace Game.Tests
{
    public class SceneTests : TempFiles
    {
        private const string User = "{\"hairstyle\":\"m_hairstyle_1_00\",\"suit\":\"n_suit_empty\",\"top\":\"n_top_1_00\",\"bottom\":\"n_bottom_1_00\",\"shoe\":\"n_shoe_1_00\",\"beard\":\"n_beard_1_00\",\"body\":\"n_body_1\",\"skin_color_values\":[\"#F8CFC7\"],\"eye_type\":\"eye_1\",\"mouth_type\":\"mouth_1\",\"nose_type\":\"nose_1\",\"face_type\":\"face_1\",\"pose\":\"n_idle_1\"}";

        /// <summary>
        /// Builds the handshake line that opens every host script. Scene("2", "2") gives
        /// dummy_scene with is_net_debug "2", scene "2", version_x_code 10700 and user_id 1001,
        /// ending in a newline so the script commands that follow start on their own line.
        /// </summary>
        private static string Scene(string scene, string debug = "0") =>
            "dummy_scene {\"is_net_debug\":\"" + debug + "\",\"version_x_code\":\"10700\",\"scene\":\"" + scene + "\",\"user_id\":\"1001\"}\n";

        [Fact]
        public void FirstStartCopiesTheBundlesAndASecondStartCopiesNothing()
        {
            // A run without a persistent folder argument starts from an empty one, so the bundles
            // are copied into update/assetbundles on this start.
            var first = HostRun.Start(Scene("9") + "wait 1\nquit\n");
            string update = Path.Combine(first.Persistent, "update", "assetbundles");
            Assert.True(File.Exists(Path.Combine(update, "scene", "main")));
            string[] downlist = File.ReadAllLines(Path.Combine(update, "downlist.cfg"));
            // downlist.cfg holds one line per copied file. The file count under update, minus
            // downlist.cfg itself, must equal its line count.
            Assert.Equal(Directory.GetFiles(update, "*", SearchOption.AllDirectories).Length - 1, downlist.Length);
            // Each downlist line begins with the bundle path and a '#', and the line for
            // scene/main ends with "#main".
            Assert.Contains(downlist, l => l.StartsWith("scene/main#") && l.EndsWith("#main"));

            // The second start reuses the first run's persistent folder, so no copy is logged.
            // Loading still reaches step 3 at 20 percent, which shows that skipping the copy does
            // not skip the step.
            var second = HostRun.Start(Scene("9") + "wait 1\nquit\n", first.Persistent);
            Assert.DoesNotContain(second.Log, l => l.Contains("CopyAllFilesToUpdatePath") || l.Contains("Copy All Files"));
            Assert.Contains("mg_common_game_load_percent {\"step\":3,\"percent\":20,\"desc\":\" Completed\",\"code\":0}", second.Sent);
        }

        [Theory]
        [InlineData("1", "dummy_get_preload_info")]
        [InlineData("2", "dummy_load_all_seats_info")]
        [InlineData("4", "ktv_init_finish")]
        [InlineData("9", null)]
        public void MainSceneStartsTheViewOfTheSceneType(string scene, string viewMessage)
        {
            // Take(4) keeps the first four load reports: 0, 7, 14 and 20 percent, the last being
            // the step the copy test also checks.
            var run = HostRun.Start(Scene(scene, "2") + "wait 1\nquit\n");
            var percents = run.SentState("mg_common_game_load_percent").Take(4).ToList();
            Assert.Equal(new[] { 0, 7, 14, 20 }, percents.Select(p => LitJson.JsonMapper.ToObject(p)["percent"]).Select(p => (int)p));
            Assert.Contains(run.Sent, l => l.StartsWith("avatar_bg_color "));
            // Scene type 9 has no view to start, so instead of a host message the log shows
            // mainView==null followed by the scene type.
            if (viewMessage != null) Assert.Contains(run.Sent, l => l.StartsWith(viewMessage + " "));
            else Assert.Contains(run.Log, l => l.Contains("mainView==null  9"));
        }

        [Fact]
        public void ViewSizeAndBackgroundColourReachTheMainSceneOnEveryStart()
        {
            // With a 1080x2160 view the camera aspect is 1080 / 2160 = 0.500. For colour 3366CC
            // the channels are 0x33 / 255 = 0.200, 0x66 / 255 = 0.400 and 0xCC / 255 = 0.800.
            string script = Scene("3") +
                "native_view_size {\"width\":1080,\"height\":2160,\"profile_type\":\"1\"}\navatar_bg_color {\"bg_color\":\"3366CC\"}\nwait 1\n" +
                "dump GameRoot/AvatarBg\ndump Main Camera\nquit\n";
            var first = HostRun.Start(script);
            // The second run skips the bundle copy, so both start paths must apply the size and
            // colour.
            foreach (var run in new[] { first, HostRun.Start(script, first.Persistent) })
            {
                Assert.Contains(run.Lines, l => l.StartsWith("+ AvatarBg renderer on color=RGBA(0.200, 0.400, 0.800, 1.000)"));
                Assert.Contains(run.Lines, l => l.StartsWith("+ Main Camera") && l.Contains("aspect=0.500"));
            }
        }

        [Fact]
        public void TheHostLoadsASceneFromTheBundleItNames()
        {
            var first = HostRun.Start(Scene("3") + "wait 1\nquit\n");
            // Writes a JSON bundle for Stage and for Hall into the update folder the first run
            // filled. Each lists one scene with a single root object named after it, such as
            // "Stage Camera".
            foreach (string name in new[] { "Stage", "Hall" })
                File.WriteAllText(Path.Combine(first.Persistent, "update", "assetbundles", "scene", name.ToLower()), "{\"scenes\":{\"" + name + "\":[{\"name\":\"" + name + " Camera\"}]}}");
            // Builds a loadsceneasyn message whose bundle path is scene/ plus the lower-cased
            // name, then waits one second.
            string Load(string name) => "loadsceneasyn {\"sceneName\":\"" + name + "\",\"sceneAssetBundleName\":\"scene/" + name.ToLower() + "\"}\nwait 1\n";
            // The loaded Main again is refused (its bundle was released once it was up), so one view builds one avatar and its
            // hidden backup; then Stage after Hall reloads its bundle, and Stage again after a missing bundle.
            string user = "user_dummy_info {\"user_dummy_info\":" + User + "}\nwait 1.5\ndump\n";
            // Order: Main, user info and a dump, Stage, Hall, Stage, the missing bundle, Stage,
            // then the final dump.
            var run = HostRun.Start(Scene("1") + "wait 1.5\n" + Load("Main") + user + Load("Stage") + Load("Hall") + Load("Stage") + Load("Missing") + Load("Stage") + "dump\nquit\n", first.Persistent);
            // One preload request and one load-completed notice: the later scene loads do not
            // repeat the startup messages.
            Assert.Single(run.SentState("dummy_get_preload_info"));
            Assert.Single(run.SentState("notifyGameLoadCompleted"));
            var roots = run.Lines.Where(l => l.StartsWith("+ ") || l.StartsWith("- ")).ToList();
            // Both dumps list the CoroutineHelper root, so its last index splits the first dump
            // from the final one.
            int second = roots.LastIndexOf("+ CoroutineHelper [CoroutineRunner]");
            // In the first dump "+ avatar" is the shown avatar and "- avatar" its hidden backup.
            Assert.Equal(new[] { "+ avatar", "- avatar" }, roots.Take(second).Where(l => l.EndsWith(" avatar")));
            // After the final Stage the only other roots are the helper and Stage Camera, so
            // Hall's root is gone.
            Assert.Equal(new[] { "+ CoroutineHelper [CoroutineRunner]", "+ Stage Camera" }, roots.Skip(second).Where(l => !l.EndsWith(" avatar")));
            var errors = run.SentState("dummy_default_error");
            // The first error is the refused reload of Main.
            Assert.Contains("Scene 'Main' couldn't be loaded", errors.First());
            // The missing bundle yields exactly one error, and no Stage load fails, including the
            // one right after the missing bundle.
            Assert.Single(errors, e => e.Contains("scene/missing"));
            Assert.DoesNotContain(errors, e => e.Contains("Scene 'Stage'"));
        }

        [Fact]
        public void SafeAreaComesFromTheHostsGameViewInfo()
        {
            var run = HostRun.Start(Scene("2", "2") + "wait 2\nquit\n");
            // Side insets are 0 and top/bottom are 141 and 102, taken from the view info the host
            // gives for this start.
            Assert.Contains(run.Log, l => l.EndsWith("left:0,right:0"));
            Assert.Contains(run.Log, l => l.EndsWith("top:141,bottom:102"));
        }

        [Fact]
        public void PauseAndResumeReachTheGame()
        {
            var run = HostRun.Start(Scene("2", "2") + "wait 1\npause\nresume\nwait 1\nquit\n");
            // The trailing space in the sent line shows the pause notice carries empty data.
            Assert.Contains("mg_common_game_pause_completed ", run.Sent);
            Assert.Contains(run.Log, l => l.Contains("OnResumeGame"));
        }

        [Fact]
        public void DebugLabelOpensTheLogListAndErrorsAreReported()
        {
            // Debug "1" shows the Version label, and tapping it opens the log list. The malformed
            // broken_state payload must produce a 500 error.
            var run = HostRun.Start(Scene("1", "1") + "wait 1\ntap Version\nbroken_state {oops\nwait 0.5\ndump GameRoot/Canvas\nquit\n");
            // The label text is "debug_" followed by the handshake's version_x_code 10700.
            Assert.Contains(run.Lines, l => l.Trim().StartsWith("+ Version text=\"debug_10700_"));
            Assert.Contains(run.Lines, l => l.Trim().StartsWith("+ LoopList(Clone)"));
            Assert.Contains(run.Lines, l => l.Contains("item=\"Log | [AVATAR]:CameraMgr Init"));
            Assert.Contains(run.SentState("dummy_default_error"), m => m.Contains("\"error_code\":500"));

            // With 0.1 s per frame the game runs at 1 / 0.1 = 10 frames a second. That is the
            // FPS:10 reported with error code 501 within the 65 s wait.
            var slow = new System.Collections.Generic.Dictionary<string, string> { ["HOST_FRAME_SECONDS"] = "0.1" };
            // Debug "0" keeps the Version label hidden, which the dump shows as "- Version".
            var quiet = HostRun.Start(Scene("9") + "wait 65\ndump GameRoot/Canvas\nquit\n", env: slow);
            Assert.Contains(quiet.Lines, l => l.Trim().StartsWith("- Version"));
            Assert.Contains(quiet.SentState("dummy_default_error"), m => m.StartsWith("{\"message\":\"FPS:10 ") && m.EndsWith("\"error_code\":501}"));
        }

        [Fact]
        public void BackgroundPictureFallsBackAndVideoPlays()
        {
            var run = HostRun.Start(Scene("2") + "wait 1\n" +
                "dummy_voice_room_basic_data {\"normal_bg\":\"https://static.example/test/resources/app/background.png\",\"dynamic_bg\":\"\"}\nwait 1\ndump GameRoot/Canvas/BackgroundImg\n" +
                "dummy_voice_room_basic_data {\"normal_bg\":\"https://static.example/test/resources/app/none.png\",\"dynamic_bg\":\"\"}\nwait 1\ndump GameRoot/Canvas/BackgroundImg\nquit\n");
            // The first image loads as a 64x128 sprite. The second URL fails and falls back to the
            // background2 sprite, with a Request Timeout 401 error sent to the host.
            Assert.Contains(run.Lines, l => l.Contains("+ Background sprite=64x128"));
            Assert.Contains(run.Lines, l => l.Contains("+ Background sprite=background2"));
            Assert.Contains("{\"message\":\"Request Timeout\",\"error_code\":401}", run.SentState("dummy_default_error"));

            var video = HostRun.Start(Scene("1") + "wait 1\nplay_video_by_url {\"url\":\"https://static.example/test/resources/app/background.png\"}\nwait 1\ndump GameRoot/Canvas\nquit\n");
            Assert.Contains(video.Lines, l => l.Contains("VideoPlayer video=https://static.example/test/resources/app/background.png playing"));
            // While the video plays, the Background line is dumped with "!Image" in it.
            Assert.Contains(video.Lines, l => l.Contains("+ Background") && l.Contains("!Image"));
        }

        [Fact]
        public void ScreenshotWritesABlankPictureOfTheViewSize()
        {
            // User info comes first so the avatar exists before the screenshot is asked for.
            var run = HostRun.Start(Scene("1") + "wait 1\nuser_dummy_info {\"user_dummy_info\":" + User + "}\nwait 1\nscreen_shot_file_path {}\nwait 1\nquit\n");
            string path = Path.Combine(run.Persistent, "screenshot.png");
            Assert.Contains("{\"file_path\":\"" + path + "\"}", run.SentState("screen_shot_file_path"));
            byte[] png = File.ReadAllBytes(path);
            // A PNG's width and height are big-endian at bytes 16-19 and 20-23, just after the
            // 8-byte signature and the IHDR length and type. Here they must be 1080 and 1920.
            Assert.Equal(1080, png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19]);
            Assert.Equal(1920, png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]);
        }

        [Fact]
        public void QuitAfterASceneDisposesTheManagers()
        {
            var run = HostRun.Start(Scene("2", "2") + "wait 1\nquit\n");
            // Each listed manager logs "<name> Dispose" when the run quits after a scene.
            foreach (var mgr in new[] { "AssetBundleMgr", "SceneMgr", "InputMgr", "UIMgr", "ChannelMgr" })
                Assert.Contains(run.Log, l => l.EndsWith(mgr + " Dispose"));
            // The destroy-completed notice with empty data must be the last thing sent to the
            // host.
            Assert.Equal("m2as-game-destroy-completed ", run.Sent.Last());
        }

        [Fact]
        public void ProgressAndVersionRules()
        {
            // SceneLoadStart maps to 0.07, the 7 percent report above, and an out-of-range step
            // such as 100 maps to 1.
            Assert.Equal(0.07f, ProgressUtil.GetProgressValue(ProgressUtil.SceneLoadStart));
            Assert.Equal(0.34f, ProgressUtil.GetProgressValue(ProgressUtil.DummyGetPreloadInfo));
            Assert.Equal(1f, ProgressUtil.GetProgressValue(100));
            // With AppVersion 10600 the check passes for target 10600 and fails for 10700. An
            // equal version therefore counts.
            GameMgr.Instance.AppVersion = "10600";
            Assert.True(ChannelMgr.Instance.IsHigherTargetVersion("10600"));
            Assert.False(ChannelMgr.Instance.IsHigherTargetVersion("10700"));
            // CheckIsTargetScene compares the given type with SceneType, which is set just before.
            GameMgr.Instance.SceneType = "3";
            Assert.True(GameMgr.Instance.CheckIsTargetScene("3"));
            Assert.False(GameMgr.Instance.CheckIsTargetScene("1"));
        }
    }
}
