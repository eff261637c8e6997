// The karaoke stage (scene "4"): stage start, background, singer switch, refresh, actions, stage effects, show/hide, lip sync, microphones, taps; then the rules they rest on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Avatar;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Runs the karaoke scene end to end. Each test starts a fresh host process on scene "4"
    /// through Run, feeds it a script of host messages, waits and dumps, then checks two things:
    /// the lines the host printed and the messages it sent back, read through Sent and SentState.
    /// Switch builds the message that puts a singer on stage. States, Mark and Part cut the output
    /// so an assertion looks at one stretch of it. The last four tests call private members through
    /// reflection inside the test process instead of the host. The lip sync one restores the shared
    /// row list and the culture it changes.
    /// </summary>
    public class KaraokeTests : TempFiles
    {
        /// <summary>
        /// The singer's look as the host sends it. Other tests derive variants with string Replace,
        /// so the substrings n_top_1_00, the suit entry and "body" must stay written exactly as
        /// they are.
        /// </summary>
        private const string User = """{"hairstyle":"m_hairstyle_1_00","suit":"n_suit_empty","top":"n_top_1_00","bottom":"n_bottom_1_00","shoe":"n_shoe_1_00","beard":"n_beard_1_00","body":"n_body_1","eye_type":"eye_1","mouth_type":"mouth_1","nose_type":"nose_1","face_type":"face_1","pose":"n_idle_1"}""";

        /// <summary>Starts scene 4, then runs the script.</summary>
        private static HostRun Run(string script, string debug = "0", string persistent = null, string sdkJson = null) =>
            HostRun.Start("dummy_scene {\"is_net_debug\":\"" + debug + "\",\"version_x_code\":\"11100\",\"scene\":\"4\",\"user_id\":\"1001\"}\nwait 1\n" + script + "\nquit\n", persistent, sdkJson);

        /// <summary>
        /// With has_next true this puts a new singer on stage. The trailing newline lets calls be
        /// joined straight to script text. Example: Switch(2, 1, false) sends user_state 2,
        /// dummy_singing_state 1 and fade_in false.
        /// </summary>
        private static string Switch(int state, int singing, bool fadeIn = true, string user = User) =>
            "dummy_switch_avatar {\"has_next\":true,\"fade_in\":" + (fadeIn ? "true" : "false") + ",\"user_state\":" + state + ",\"dummy_singing_state\":" + singing + ",\"user_dummy_info\":" + user + "}\n";

        /// <summary>The animator state of the singer's body in each dump, in order.</summary>
        private static List<string> States(HostRun r) =>
            r.Lines.Where(l => l.Trim().StartsWith("+ n_body_1 animator=")).Select(l => l.Trim().Substring("+ n_body_1 animator=".Length)).ToList();

        /// <summary>A dump of one camera marks the end of a group of lines; this is the n-th group.</summary>
        private const string Mark = "dump GameRoot/VircualCamera/CM_Init\n";
        /// <summary>
        /// The Mark dump prints a line starting "+ CM_Init", which closes one group; that line
        /// itself is dropped. With two marks in a script, Part(r, 0) is everything before the
        /// first, and Part(r, 2) is everything after the second. An n past the last group throws.
        /// </summary>
        private static List<string> Part(HostRun r, int n)
        {
            // One group exists from the start, so the lines printed before the first mark belong
            // to group 0.
            var groups = new List<List<string>> { new List<string>() };
            foreach (var l in r.Lines) if (l.StartsWith("+ CM_Init")) groups.Add(new List<string>()); else groups.Last().Add(l);
            return groups[n];
        }

        [Fact]
        public void StageStartShowsKtvRootReportsInitAndLoadsTheEffects()
        {
            var r = Run("dump");
            var sent = r.Sent;
            Assert.Contains("ktv_init_finish \"\"", sent);
            Assert.Contains("dummy_voice_room_basic_data \"\"", sent);
            // done is the index of the 100 percent load message. The init report must come before
            // it, and the two notify messages must follow it directly.
            int done = sent.FindIndex(l => l.Contains("\"percent\":100,"));
            Assert.True(sent.IndexOf("ktv_init_finish \"\"") < done);
            Assert.Equal(new[] { "notifyGameLoadCompleted {}", "notifyGameStarted {}" }, sent.Skip(done + 1).Take(2));
            // KtvRoot is listed with + and GameRoomRoot with -, which is how the test tells the
            // stage root is on and the room root off.
            Assert.Contains(r.Lines, l => l.StartsWith("  + KtvRoot"));
            Assert.Contains(r.Lines, l => l.StartsWith("  - GameRoomRoot"));
            Assert.Contains(r.Lines, l => l.StartsWith("- Light_multiple"));
            Assert.Contains(r.Lines, l => l.Trim().StartsWith("- pkStart"));
            // Every stage effect is already loaded as a hidden clone, four spaces deep, before any
            // effect is played.
            foreach (var fx in new[] { "EnterEffect", "Combo5", "Combo10", "Combo15", "Combo20", "FirstCool", "FirstBravo", "effe_ktv_gift_1", "effe_ktv_gift_4" })
                Assert.Contains("    - " + fx + "(Clone)", r.Lines);
            // A host that fails the view info request still gets asked for the room data.
            string json = HostRun.Temp("sdk-answers-", ".json");
            // Copies the stock answer file, drops the game_view_info answer, and passes the copy
            // to the host through HOST_SDK_JSON. This makes the view info request fail.
            var answers = LitJson.JsonMapper.ToObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "host_sdk.json")));
            ((System.Collections.IDictionary)answers).Remove("game_view_info");
            File.WriteAllText(json, answers.ToJson());
            Assert.Contains("dummy_voice_room_basic_data \"\"", Run("wait 1", sdkJson: json).Sent);
        }

        [Fact]
        public void BackgroundComesFromUrlOrStreamingAssetsAndTheColourFromTheHost()
        {
            // The first background is a relative path that does not exist, so nothing shows. The
            // update then supplies a URL image and a video, and the last message sets the camera
            // colour.
            var r = Run("dummy_voice_room_basic_data {\"normal_bg\":\"bg/missing.png\"}\nwait 0.5\ndump GameRoot/Canvas/BackgroundImg\n" +
                "dummy_update_voice_room_data {\"normal_bg\":\"http://static.example/resources/app/background.png\",\"dynamic_bg\":\"http://static.example/resources/app/bg.mp4\"}\nwait 2\n" +
                "dump GameRoot/Canvas/BackgroundImg\ndump GameRoot/Canvas/VideoPlayer\nktv_update_dummy_bg_color {\"color\":\"#336699\"}\ndump Main Camera", debug: "1");
            // A relative background path is looked up under StreamingAssets.
            Assert.Contains(r.Log, l => l.Contains("LoadTextureFromFile path:") && l.EndsWith(Path.Combine("StreamingAssets", "bg", "missing.png")));
            // One Background line per dump: the first is hidden with no sprite, the second is
            // shown with the 64x128 image.
            var bg = r.Lines.Where(l => Regex.IsMatch(l, @"^\s*[+-] Background ")).ToList();
            Assert.StartsWith("- Background sprite=none", bg[0].Trim());
            Assert.Matches(@"^\+ Background .*sprite=64x128", bg[1].Trim());
            Assert.Contains(r.Lines, l => l.StartsWith("+ VideoPlayer video=http://static.example/resources/app/bg.mp4 playing"));
            // The logged scale must equal the view width divided by the image width of 64, to
            // three decimals. For example, a width of 1080 gives 16.875.
            var m = r.Log.Select(l => Regex.Match(l, @"ViewWidth (\d+) .* width64 .*scale([\d.]+)")).First(x => x.Success);
            Assert.Equal(float.Parse(m.Groups[1].Value) / 64, float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture), 3);
            // "#336699" comes out as 0x33/255 = 0.2, 0x66/255 = 0.4 and 0x99/255 = 0.6, with alpha
            // 1.
            Assert.Contains(r.Lines, l => l.StartsWith("+ Main Camera camera bg=RGBA(0.200, 0.400, 0.600, 1.000)"));
        }

        [Fact]
        public void SwitchingSingersSendsTheOldOneOffAndBuildsTheNewOne()
        {
            // A singer in state 2 enters. The script dumps during the entrance, then after 3.6
            // seconds once it is over. Switch(1, 1) replaces that singer and dumps while the old
            // one leaves and after the new one arrives. has_next false then empties the stage.
            var r = Run(Switch(2, 0) + "wait 0.5\ndump GameRoot/KtvRoot\ndump avatar\nwait 3.6\ndump avatar\n" + Mark +
                Switch(1, 1) + "wait 0.5\ndump\nwait 2\n" + Mark + "dump\n" + Mark + "dummy_switch_avatar {\"has_next\":false,\"fade_in\":true}\nwait 2.2\ndump");
            // Two departures, the replaced singer and the last one, each report not seated and
            // exit status 1. The first switch, onto an empty stage, reports neither.
            Assert.Equal(2, r.SentState("ktv_role_status").Count(s => s == "{\"is_seated\":false}"));
            Assert.Equal(new[] { "{\"status\":1}", "{\"status\":1}" }, r.SentState("ktv_role_exit"));
            var first = Part(r, 0);
            Assert.Contains("  + LightBeam animator=light_beam_enter", first);
            Assert.Contains("  + EnterEffect(Clone)", first);
            Assert.Contains(first, l => l.StartsWith("  + microphone_1(Clone)"));
            // The first two avatar dumps show the entrance animation, then the standing idle that
            // follows it.
            Assert.Equal(new[] { "n_ktv_stand_enter_2", "n_idle_ktv_stand_1" }, States(r).Take(2));
            var leaving = Part(r, 1);
            Assert.Contains(leaving, l => l.Trim() == "+ LightBeam animator=light_beam_leave");
            Assert.Contains(leaving, l => l.Trim() == "+ n_body_1 animator=n_ktv_stand_leave_2");
            var now = Part(r, 2);
            // After the swap exactly one shown avatar root remains. Because the new singer sings,
            // a standing microphone replaces the hand one.
            Assert.Single(now, l => l.StartsWith("+ avatar"));
            Assert.Contains(now, l => l.Trim() == "+ n_body_1 animator=f_ktv_slow_01");
            Assert.Contains(now, l => l.StartsWith("+ microphone_2(Clone)"));
            Assert.DoesNotContain(now, l => l.Contains("microphone_1"));
            // Once the stage is emptied, the last dump lists no avatar root and no microphone at
            // all.
            Assert.DoesNotContain(Part(r, 3), l => l.StartsWith("+ avatar") || l.StartsWith("- avatar") || l.Contains("microphone"));
        }

        [Fact]
        public void RefreshChangesPartsAndColoursAndTheEndOfASongBringsTheHandMicrophoneBack()
        {
            // The refreshed user has no suit; a second end of song in the same frame still leaves one microphone.
            string user = User.Replace("n_top_1_00", "n_top_2_00").Replace("\"suit\":\"n_suit_empty\",", "").Replace("\"body\"", "\"skin_color_values\":[\"#AA8866\"],\"body\"");
            // end_of_song 1 is what brings the hand microphone back. This refresh also carries the
            // new look.
            string refresh = "refresh_avatar {\"user_state\":2,\"end_of_song\":1,\"user_dummy_info\":" + user + "}\n";
            // The second refresh has no user info and comes straight after the first. The last one
            // arrives after the stage has been emptied.
            var r = Run(Switch(2, 1, false) + "wait 1\ndump\n" + Mark + refresh + "refresh_avatar {\"user_state\":2,\"end_of_song\":1}\nwait 1\ndump\n" + Mark +
                "dummy_switch_avatar {\"has_next\":false,\"fade_in\":true}\nwait 2.2\n" + refresh + "wait 0.5");
            // Singing state 1 first gives the standing microphone.
            Assert.Contains(Part(r, 0), l => l.StartsWith("+ microphone_2(Clone)"));
            var after = Part(r, 1);
            // After the end of the song the standing microphone is gone, and exactly one hand
            // microphone hangs under the avatar.
            Assert.DoesNotContain(after, l => l.Contains("microphone_2"));
            Assert.Single(after, l => l.StartsWith("  + microphone_1(Clone)"));
            Assert.Contains(after, l => l.StartsWith("  + n_top_2_00"));
            // The colour from skin_color_values lands on the skin material.
            Assert.Contains(after, l => l.Contains("mat=n_body_1_skin") && l.Contains("_BaseColor=#AA8866"));
            // A refresh on the empty stage changes nothing and fails nothing.
            Assert.DoesNotContain(r.SentState("dummy_default_error"), m => m.Contains("Exception"));
        }

        [Fact]
        public void ActionsWaitForTheEntranceSingingSwapsTheMicrophoneAndPosesChange()
        {
            // Sent 0.5 seconds into the entrance, this first action must not cut the entrance
            // short.
            const string heart = "dummy_do_action {\"resource_name\":\"n_hand_heart_gesture_l\"}\n";
            // The guest's action, started on later and later frames, each time ends in the default idle.
            string again = string.Concat(Enumerable.Repeat(heart + "wait 2.1\ndump avatar/n_body_1\n", 24));
            // Twenty-four repetitions of action, 2.1-second wait and dump drift the start across
            // frames. Each must finish back in the standing idle.
            var r = Run(Switch(2, 0) + "wait 0.5\n" + heart + "wait 0.2\ndump avatar\nwait 3.5\n" + again + Mark +
                "dummy_do_action {\"resource_name\":\"f_ktv_slow_01\"}\nwait 0.5\ndump\n" + Mark + heart + "wait 0.5\ndump avatar/n_body_1\nwait 2\ndump avatar/n_body_1\n" +
                "dummy_switch_pose {\"resource_name\":\"n_idle_ktv_sit_1\"}\ndump avatar/n_body_1");
            // Checked 0.2 seconds after the first action, the body is still in the entrance.
            Assert.Equal("n_ktv_stand_enter_2", States(r)[0]);
            Assert.Equal(Enumerable.Repeat("n_idle_ktv_stand_2_1", 24), States(r).Skip(1).Take(24));
            Assert.Contains(Part(r, 0), l => l.StartsWith("  + microphone_1(Clone)"));
            Assert.Contains(Part(r, 1), l => l.StartsWith("+ microphone_2(Clone)"));
            Assert.DoesNotContain(Part(r, 1), l => l.Contains("microphone_1"));
            // The singing action replaces the idle. A later action plays, and two seconds after it
            // the singing pose returns. A pose switch then sets the sitting idle directly.
            Assert.Equal(new[] { "f_ktv_slow_01", "n_hand_heart_gesture_l", "f_ktv_slow_01", "n_idle_ktv_sit_1" }, States(r).Skip(25));
        }

        [Fact]
        public void StageEffectsShowAndCombosFireTheLightBeam()
        {
            // combo_10 drives the light beam and shows only its own effect, leaving Combo5 hidden.
            // Likewise gift 3 leaves gift 2 hidden.
            var r = Run("play_stage_effect {\"resource_name\":\"combo_10\"}\ndump GameRoot/KtvRoot\n" + Mark +
                "play_stage_effect {\"resource_name\":\"first_bravo\"}\nplay_stage_effect {\"resource_name\":\"effe_ktv_gift_3\"}\ndump GameRoot/KtvRoot");
            var combo = Part(r, 0);
            Assert.Contains("  + LightBeam animator=combo_10", combo);
            Assert.Contains("  + Combo10(Clone)", combo);
            Assert.Contains("  - Combo5(Clone)", combo);
            var more = Part(r, 1);
            Assert.Contains("  + FirstBravo(Clone)", more);
            Assert.Contains("  + effe_ktv_gift_3(Clone)", more);
            Assert.Contains("  - effe_ktv_gift_2(Clone)", more);
        }

        [Fact]
        public void DummyStateShowsOrHidesTheStage()
        {
            var r = Run("dummy_state {\"state\":\"0\"}\ndump Main Camera\ndummy_state {\"state\":\"1\"}\ndump Main Camera\ndummy_state {\"state\":\"2\"}\ndump Main Camera");
            // Reads the camera's culling mask from each dump. State 1 gives -1, every layer;
            // states 0 and 2 give 0, no layer.
            var masks = r.Lines.Where(l => l.StartsWith("+ Main Camera")).Select(l => Regex.Match(l, @"mask=(-?\d+)").Groups[1].Value);
            Assert.Equal(new[] { "0", "-1", "0" }, masks);
        }

        [Fact]
        public void SingingFeedsThePcmRowsToTheLipSyncAndStoppingClosesTheMouth()
        {
            // Six dumps about 30 ms apart while singing, so at least one should catch a vowel.
            string frames = string.Concat(Enumerable.Repeat("wait 0.03\ndump avatar/n_body_1/n_body1\n", 6));
            var r = Run(Switch(2, 0, false) + "wait 1\navatar_singing {\"is_singing\":\"1\"}\n" + frames + Mark + "avatar_singing {\"is_singing\":\"0\"}\nwait 0.5\ndump avatar/n_body_1/n_body1");
            // A vowel is a blend-shape weight printed as A, I, U, E or O followed by a digit.
            bool Vowel(string l) => Regex.IsMatch(l, @" [AIUEO]=\d");
            Assert.Contains(Part(r, 0), l => l.Contains("+ n_body1 ") && Vowel(l));
            // After singing stops and half a second passes, no vowel weight is left.
            Assert.Contains(Part(r, 1), l => l.Contains("+ n_body1 ") && !Vowel(l));
        }

        [Fact]
        public void AHandMicrophoneIsBoundToTheBonesAndAMissingMaterialIsReported()
        {
            var r = Run(Switch(2, 0, false) + "wait 1\ndump avatar");
            // The hand microphone must be found under the avatar (index above 0). Its mesh is then
            // looked for among the lines after it.
            int mic = r.Lines.FindIndex(l => l.StartsWith("  + microphone_1(Clone)"));
            Assert.True(mic > 0);
            // The microphone mesh is skinned to the singer, with n_body_1/Hips as its root bone.
            Assert.Contains(r.Lines.Skip(mic), l => l.StartsWith("    + microphone mesh=microphone_1_mesh") && l.EndsWith("root=n_body_1/Hips"));
            // Deletes the microphone bundle from the first run's folder. The second run reuses
            // that folder, so the host finds the bundle gone, reports a 404 and builds no
            // microphone.
            File.Delete(Path.Combine(r.Persistent, "update", "assetbundles", "prop", "microphone"));
            var again = Run(Switch(2, 0, false) + "wait 1\ndump avatar", persistent: r.Persistent);
            Assert.Contains("dummy_default_error {\"message\":\"No Available Resource\",\"error_code\":404}", again.Sent);
            Assert.DoesNotContain(again.Lines, l => l.Contains("microphone_1"));
        }

        [Fact]
        public void TappingTheMicrophoneOrTheStageBoxClicksTheSeatButNotDuringTheEntrance()
        {
            // The box tap at 0.3 seconds falls in the entrance and is ignored. The later
            // microphone tap and box tap each click the seat, giving two.
            var r = Run(Switch(2, 1) + "wait 0.3\ntap KTV_BoxCollider\nwait 2\ntap microphone_2(Clone)\nwait 0.6\ntap KTV_BoxCollider");
            Assert.Equal(2, r.SentState("dummy_click_seat").Count);
        }

        [Fact]
        public void TheSingersAnimationFollowsRoleSingingAndFadeIn()
        {
            string Step(int state, int singing, bool fade) => Switch(state, singing, fade) + "wait 2.2\ndump avatar/n_body_1\n";
            // Each step waits 2.2 seconds before dumping. Traced in order: state 1 with fade gives
            // emcee_idel, state 0 with fade waving, state 1 without fade n_idle_5_start, state 2
            // the standing idle, singing f_ktv_slow_01, then back to the idle. A refresh to state
            // 1 at the end of the song gives n_idle_5_start.
            var r = Run(Step(1, 0, true) + Step(0, 0, true) + Step(1, 0, false) + Step(2, 0, false) + Step(2, 1, false) + Step(2, 0, false) +
                "refresh_avatar {\"user_state\":1,\"end_of_song\":1}\nwait 0.2\ndump avatar/n_body_1\n");
            Assert.Equal(new[] { "emcee_idel", "n_waving_gesture_enter", "n_idle_5_start", "n_idle_ktv_stand_2_1", "f_ktv_slow_01", "n_idle_ktv_stand_2_1", "n_idle_5_start" }, States(r));
        }

        [Fact]
        public void OnlyNamesInTheHandHeldListAreHandHeld()
        {
            // No host runs here, so the static asset path is set by hand before the private
            // GetTypeByName is reached through reflection.
            Application.streamingAssetsPath = Path.Combine(Host.Driver.Root, "Avatar", "StreamingAssets");
            var type = typeof(KaraokeMicrophone).GetMethod("GetTypeByName", BindingFlags.NonPublic | BindingFlags.Instance);
            object Of(string n) => type.Invoke(new KaraokeMicrophone(), new object[] { n });
            Assert.Equal(KaraokeMicrophone.MicroPhoneType.Handled, Of("microphone_1"));
            Assert.Equal(KaraokeMicrophone.MicroPhoneType.Standing, Of("microphone_2"));
            // Any name outside the hand-held list counts as standing, even one like microphone_9.
            Assert.Equal(KaraokeMicrophone.MicroPhoneType.Standing, Of("microphone_9"));
        }

        [Fact]
        public void PcmRowsAreParsedWithADotWhateverTheLocaleAndWalkedInTurn()
        {
            Application.streamingAssetsPath = Path.Combine(Host.Driver.Root, "Avatar", "StreamingAssets");
            // The row list is a shared static, so it is copied here and put back in finally.
            var rows = ConfigMgr.KtvPcmDataList;
            var saved = rows.ToList();
            var culture = CultureInfo.CurrentCulture;
            try
            {
                rows.Clear();
                // Row 0 has an unparsable third field, and row 1 uses exponent notation.
                rows.AddRange(new[] { "0.5|-0.25|x", "1e-1" });
                // de-DE writes decimals with a comma. The view's own en-US culture, set below, is
                // what must make "0.5" read as a half.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var view = new KaraokeRoomView();
                var avatar = new BaseAvatar();
                // Start is called here by hand, before the recognizer field is read from the lip
                // sync.
                avatar.AudioLipSync.Start();
                void Set(string n, object v) => typeof(KaraokeRoomView).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(view, v);
                Set("_currentAvatar", avatar);
                Set("_culture", new CultureInfo("en-US"));
                Set("_isSinging", true);
                var read = typeof(KaraokeRoomView).GetMethod("ReadPcmData", BindingFlags.NonPublic | BindingFlags.Instance);
                var recognizer = typeof(LipSync.LipSync).GetField("runtimeRecognizer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(avatar.AudioLipSync) as LipSync.LipSyncRuntimeRecognizer;
                var fed = new List<float[]>();
                // Three reads walk row 0, row 1, then wrap back to row 0. Each spectrum is taken
                // after its read.
                for (int i = 0; i < 3; i++) { read.Invoke(view, null); fed.Add(recognizer.playingAudioSpectrum); }
                Set("_isSinging", false);
                read.Invoke(view, null);
                fed.Add(recognizer.playingAudioSpectrum);
                // "x" becomes 0, and "1e-1" becomes 0.1.
                Assert.Equal(new[] { 0.5f, -0.25f, 0f }, fed[0]);
                Assert.Equal(new[] { 0.1f }, fed[1]);
                Assert.Equal(fed[0], fed[2]);
                // When not singing, a single zero is fed, which closes the mouth.
                Assert.Equal(new[] { 0f }, fed[3]);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                rows.Clear();
                rows.AddRange(saved);
            }
        }

        [Fact]
        public void HexToColorReadsHtmlColoursAndGivesTransparentBlackForOthers()
        {
            var hex = typeof(KaraokeRoomView).GetMethod("HexToColor", BindingFlags.NonPublic | BindingFlags.Instance);
            Color C(string s) => (Color)hex.Invoke(new KaraokeRoomView(), new object[] { s });
            // A six-digit colour is opaque. Eight digits add alpha, so 0x80 gives 128/255. A
            // colour name such as "red" is also read.
            Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 1f), C("#336699"));
            Assert.Equal(128 / 255f, C("#33669980").a, 3);
            Assert.Equal(new Color(1, 0, 0, 1), C("red"));
            // Without the leading #, the result is all zeros, transparent black.
            var bad = C("336699");
            Assert.Equal(new[] { 0f, 0f, 0f, 0f }, new[] { bad.r, bad.g, bad.b, bad.a });
        }
    }
}
