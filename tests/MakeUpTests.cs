// The make-up view (scenes "1" and "3"): avatars built from parts, dressing, colours, face, poses, seats, actions, cameras; then the rules they rest on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avatar;
using Cinemachine;
using LitJson;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Runs the make-up view end to end, in scene 1 unless scene 3 is given. Each test starts a
    /// host with a version code (10700 by default), loads User in place of $U, and sends dressing,
    /// colour, face, pose, seat, action and camera messages. It then reads the dumped objects
    /// through Obj, Slot and Live, and the replies through SentState. Two tests rerun in the first
    /// run's folder after editing its asset bundles. The last four call AvatarUtil, AvatarParts,
    /// UserMgr and CameraMgr directly in the test process. The camera one builds its own virtual
    /// cameras, destroys them and disposes the static manager afterwards.
    /// </summary>
    public class MakeUpTests : TempFiles
    {
        /// <summary>
        /// Hair carries two colours in one comma-joined string. The mouth colour is a JSON object
        /// written as a string inside the array.
        /// </summary>
        private const string User = """{"hairstyle":"m_hairstyle_1_00","hair_color_values":["#332211,#AA8844"],"suit":"n_suit_empty","top":"n_top_1_00","bottom":"n_bottom_1_00","shoe":"n_shoe_1_00","beard":"n_beard_1_00","beard_color_values":["#221100"],"body":"n_body_1","skin_color_values":["#F8CFC7"],"eye_color_values":["#3366CC"],"mouth_color_values":["{\"mouthColor\":\"#CC3344\",\"mouthColorIntensity\":\"0.5\",\"mouthSmoothIntensity\":\"0.3\"}"],"eye_type":"eye_1","mouth_type":"mouth_1","nose_type":"nose_1","face_type":"face_1","pose":"n_idle_1"}""";
        /// <summary>
        /// Loads User as the only avatar and gives it a second to build. Run replaces $U after the
        /// script is joined, so $U also works inside this text.
        /// </summary>
        private const string One = "user_dummy_info {\"user_dummy_info\":$U}\nwait 1\n";

        /// <summary>Starts the scene, then runs the script ($U = the user above).</summary>
        private static HostRun Run(string script, string scene = "1", string version = "10700", string persistent = null) =>
            HostRun.Start("dummy_scene {\"is_net_debug\":\"0\",\"version_x_code\":\"" + version + "\",\"scene\":\"" + scene + "\",\"user_id\":\"1001\"}\nwait 1\n" + script.Replace("$U", User) + "\n", persistent);

        /// <summary>
        /// type_code is the upper-cased type. color names an entry in dummy_shader_configs, whose
        /// shader_value is the hex applied. repel lists, for each part the item pushes aside, the
        /// resource and colour that slot takes when it comes back.
        /// </summary>
        private static string Item(string name, string type, string color = "", string configs = "[]", string repel = "[]") =>
            "selected_resource_items {\"resource_name\":\"" + name + "\",\"resource_type\":\"" + type + "\",\"resource_url\":\"\",\"resource_md5\":\"\",\"type_code\":\"" + type.ToUpper() + "\",\"color\":\"" + color + "\",\"dummy_shader_configs\":" + configs + ",\"repel_resource_defaults\":" + repel + "}\n";

        /// <summary>The dump lines of the named object, in order, trimmed.</summary>
        private static List<string> Obj(HostRun r, string name) =>
            r.Lines.Select(l => l.Trim()).Where(l => !l.StartsWith("> ") && l.Length > 2 && (l.Substring(2) + " ").StartsWith(name + " ")).ToList();

        /// <summary>A slot's part object (named as its resource) in each dump.</summary>
        private static List<string> Slot(HostRun r, string prefix) =>
            r.Lines.Select(l => l.Trim()).Where(l => l.Length > 2 && l.Substring(2).StartsWith(prefix) && l.EndsWith("_00")).ToList();

        /// <summary>The live virtual camera in the n-th dump of the cameras.</summary>
        private static string Live(HostRun r, int dump) => r.Lines.Select(l => l.Trim()).Where(l => l.EndsWith("priority=1")).ElementAt(dump).Split(' ')[1];

        [Fact]
        public void SeveralAvatarsAreBuiltFromTheirPartsAndTheFirstShows()
        {
            // Two looks are preloaded, differing only in their top.
            var r = Run("dummy_get_preload_info {\"dummy_defaults\":[$U," + User.Replace("n_top_1_00", "n_top_2_00") + "]}\nwait 1\ndump\n");
            // Only the messages after the preload request are checked.
            var sent = r.Sent.SkipWhile(l => !l.StartsWith("dummy_get_preload_info")).Skip(1).ToList();
            // Substring(28) drops "mg_common_game_load_percent" and its space. The load reports
            // exactly 34, 40, 47 and 100 percent.
            Assert.Equal(new[] { 34, 40, 47, 100 }, sent.Where(l => l.StartsWith("mg_common_game_load_percent")).Select(l => (int)JsonMapper.ToObject(l.Substring(28))["percent"]));
            // The two notify messages are the only ones after the four percent reports.
            Assert.Equal(new[] { "notifyGameLoadCompleted {}", "notifyGameStarted {}" }, sent.Skip(4));
            Assert.Equal("CM_Init", Live(r, 0));
            // The first look is shown and the second built hidden.
            Assert.Equal(new[] { "+ avatar", "- avatar" }, r.Lines.Where(l => l.StartsWith("+ avatar") || l.StartsWith("- avatar")));
            Assert.Equal(new[] { "+ n_top_1_00", "+ n_top_2_00" }, Obj(r, "n_top_1_00").Concat(Obj(r, "n_top_2_00")));
            // Each top is skinned to its own body's Hips. A part with no colour set prints its
            // material with empty parentheses.
            Assert.EndsWith("mesh=n_top_1_mesh mat=n_top_1_00() root=n_body_1/Hips", Obj(r, "n_top_1").Single());
            Assert.EndsWith("mesh=n_top_2_mesh mat=n_top_2_00() root=n_body_1/Hips", Obj(r, "n_top_2").Single());
            Assert.All(Obj(r, "n_body1"), l => Assert.Contains("face_1=100", l));
            // The skin colour is set on an instance of the skin material.
            Assert.Contains("mat=n_body_1_skin (Instance)(_BaseColor=#F8CFC7)", Obj(r, "n_body1")[0]);
            Assert.Equal(2, Obj(r, "n_body_1").Count(l => l.Contains("animator=n_idle_1")));
        }

        [Fact]
        public void OneAvatarGetsAHiddenBackupAndItsSceneCamera()
        {
            // A single avatar still gets a hidden second copy and the preview camera.
            var r = Run(One + "dump\n");
            Assert.Equal(new[] { "+ avatar", "- avatar" }, r.Lines.Where(l => l.StartsWith("+ avatar") || l.StartsWith("- avatar")));
            Assert.Equal("CM_Preview", Live(r, 0));
            Assert.Equal("{\"step\":4,\"percent\":100,\"desc\":\" Completed\",\"code\":0}", r.SentState("mg_common_game_load_percent").Last());
            // Scene 3 builds no backup until a save, which a reset then brings back.
            var profile = Run(One + "save_dummy {}\nwait 1\nreset_dummy {}\nwait 1\ndump\n", "3");
            // The profile scene uses its own camera, and the save and reset there send no error.
            Assert.Equal("CM_Profile", Live(profile, 0));
            Assert.Equal(new[] { "+ avatar", "- avatar" }, profile.Lines.Where(l => l.StartsWith("+ avatar") || l.StartsWith("- avatar")));
            Assert.Empty(profile.SentState("dummy_default_error"));
        }

        [Fact]
        public void DressingSwapsMeshAndMaterialAndJugglesTheSuit()
        {
            // The suit's repel list holds the default top and a blue n_bottom_2_00. Choosing a red
            // top then ends the suit, and the empty beard hides the beard. An unknown top comes
            // last.
            var r = Run(One
                + Item("f_suit_2_00", "suit", repel: """[{"resource_type":"top","resource_name":"n_top_1_00","color":""},{"resource_type":"bottom","resource_name":"n_bottom_2_00","color":"blue","dummy_shader_configs":[{"color":"blue","dummy_shader_config_items":[{"shader_value":"#0000FF"}]}]}]""")
                + "wait 0.5\ndump avatar\n"
                + Item("n_top_2_00", "top", "red", """[{"color":"red","dummy_shader_config_items":[{"shader_value":"#FF0000"}]}]""")
                + Item("n_beard_empty", "beard") + "wait 0.5\ndump avatar\n"
                + Item("n_top_9_00", "top") + "wait 0.5\ndump avatar\n");
            // The first existence check reports the suit as present, exist 1.
            Assert.Equal("{\"type_code\":\"SUIT\",\"resource_name\":\"f_suit_2_00\",\"exist\":1}", r.SentState("check_resource_exist")[0]);
            // Traced per dump: the top is hidden under the suit, shown as the chosen n_top_2_00,
            // and then back to the default n_top_1_00 after the unknown n_top_9_00.
            Assert.Equal(new[] { "- n_top_1_00", "+ n_top_2_00", "+ n_top_1_00" }, Slot(r, "n_top_"));
            // The bottom stays n_bottom_1_00 under the suit. When the suit ends, it comes back as
            // the repel list's n_bottom_2_00.
            Assert.Equal(new[] { "- n_bottom_1_00", "+ n_bottom_2_00", "+ n_bottom_2_00" }, Slot(r, "n_bottom_"));
            Assert.Equal(new[] { "+ f_suit_2_00", "- f_suit_2_00", "- f_suit_2_00" }, Slot(r, "f_suit_"));
            Assert.Equal(new[] { "+ n_beard_1_00", "- n_beard_1_00", "- n_beard_1_00" }, Slot(r, "n_beard_"));
            // The slot's skinned object keeps its first name, here f_suit_1, while its mesh and
            // material change.
            Assert.Contains("mesh=f_suit_2_mesh mat=f_suit_2_00()", Obj(r, "f_suit_1")[0]);
            // The colour names red and blue resolve through the shader configs to _Color on
            // instanced materials.
            Assert.Contains("mesh=n_top_2_mesh mat=n_top_2_00 (Instance)(_Color=#FF0000)", Obj(r, "n_top_1")[1]);
            Assert.Contains("mesh=n_bottom_2_mesh mat=n_bottom_2_00 (Instance)(_Color=#0000FF)", Obj(r, "n_bottom_1")[1]);
            Assert.Contains("mesh=n_top_1_mesh mat=n_top_1_00()", Obj(r, "n_top_1")[2]);
            // A part whose mesh is missing changes the slot to its default too.
            File.WriteAllText(Path.Combine(r.Persistent, "update", "assetbundles", "parts", "n_top_3_00"), "{\"assets\":{\"n_top_3_00\":{\"type\":\"Material\"}}}");
            var noMesh = Run(One + Item("n_top_2_00", "top") + "wait 0.5\n" + Item("n_top_3_00", "top") + "wait 0.5\ndump avatar\n", persistent: r.Persistent);
            // Only one top appears in the single dump: the default, not n_top_3_00.
            Assert.Equal(new[] { "+ n_top_1_00" }, Slot(noMesh, "n_top_"));
            Assert.Contains("mesh=n_top_1_mesh mat=n_top_1_00()", Obj(noMesh, "n_top_1").Single());
        }

        [Fact]
        public void RecolouringSetsEachPartsPropertiesAndIsKeptForTheBackup()
        {
            // Each part is recoloured, then saved, then reset. The second dump shows what the
            // backup kept.
            var r = Run(One
                + "selected_resource_color {\"resource_type\":\"hairstyle\",\"hex_color\":\"#112233,#445566\"}\n"
                + "selected_resource_color {\"resource_type\":\"body\",\"hex_color\":\"#AA8877\"}\n"
                + "selected_resource_color {\"resource_type\":\"eye\",\"hex_color\":\"#00FF00\"}\n"
                + "selected_resource_color {\"resource_type\":\"beard\",\"hex_color\":\"#123456\"}\n"
                + "selected_resource_color {\"resource_type\":\"mouth\",\"hex_color\":\"{\\\"mouthColor\\\":\\\"#FF0000\\\",\\\"mouthColorIntensity\\\":\\\"0.8\\\",\\\"mouthSmoothIntensity\\\":\\\"0.6\\\"}\"}\n"
                + "selected_resource_color {\"resource_type\":\"shoe\",\"hex_color\":\"#654321\"}\n"
                + "dump avatar\nsave_dummy {}\nwait 1\nreset_dummy {}\nwait 1\ndump avatar\n");
            // Index 0 is the dump before saving, and 1 the dump after the reset.
            foreach (int i in new[] { 0, 1 })
            {
                Assert.Contains("(_BaseColor=#112233 _HairMaskColor=#445566)", Obj(r, "m_hairstyle_1")[i]);
                // The body colour reaches the head material as well, next to the three mouth
                // values.
                Assert.Contains("mat=n_body_1_head (Instance)(_BaseColor=#AA8877 _MouthColor=#FF0000 _MouthColorIntensity=0.8 _MouthSmoothIntensity=0.6", Obj(r, "n_body1")[i]);
                Assert.Contains("mat=n_body_1_skin (Instance)(_BaseColor=#AA8877)", Obj(r, "n_body1")[i]);
                Assert.Contains("(_EyeMaskColor=#00FF00)", Obj(r, "n_eye_r_1")[i]);
                Assert.Contains("(_HairMaskColor=#123456)", Obj(r, "n_beard_1")[i]);
            }
            // The shoe colour is checked in the first dump only.
            Assert.Contains("(_Color=#654321)", Obj(r, "n_shoe_1")[0]);
        }

        [Fact]
        public void FaceShapeSetsItsGroupTheBeardAndTheEyelashes()
        {
            // face_2 is given 80. eye_2, sent without a value, gets 100.
            var r = Run(One + "custom_appearance {\"resource_name\":\"face_2\",\"value\":80}\ncustom_appearance {\"resource_name\":\"eye_2\"}\ndump avatar\n");
            // The face, mouth, nose and eye groups each keep one shape. The untouched ones stay at
            // 100.
            Assert.Contains(" face_2=80 mouth_1=100 nose_1=100 eye_2=100 ", Obj(r, "n_body1")[0]);
            // The beard follows the face shape at 100, not at the 80 given to the body.
            Assert.Contains("mesh=n_beard_1_mesh face_2=100 mat", Obj(r, "n_beard_1")[0]);
            Assert.Contains("mesh=n_eyelash_l_mesh eye_2=100", Obj(r, "n_eyelash_l_1")[0]);
        }

        [Fact]
        public void FaceDecalSetsAndClearsTheLiveryMap()
        {
            var r = Run(One + Item("n_facedecal_1_00", "facedecal") + "wait 0.2\ndump avatar/n_body_1/n_body1\n" + Item("n_facedecal_empty", "facedecal") + "dump avatar/n_body_1/n_body1\n");
            // The decal sets the livery map to its texture, and the empty decal sets it to none.
            // The metallic value stays at 0.2 both times.
            Assert.Contains("_LiveryMap=n_facedecal_1_00 _liverMetallic=0.2)", Obj(r, "n_body1")[0]);
            Assert.Contains("_LiveryMap=none _liverMetallic=0.2)", Obj(r, "n_body1")[1]);
        }

        [Fact]
        public void PosesAndActionsSetTheirExpressionsAndTheAvatarBlinksAfterFourSeconds()
        {
            var r = Run("user_dummy_info {\"user_dummy_info\":$U}\nwait 3.3\ndump avatar/n_body_1\ndummy_do_action {\"resource_name\":\"n_hand_heart_gesture_l\"}\nwait 0.8\ndump avatar/n_body_1\n"
                + "dummy_switch_pose {\"resource_name\":\"n_idle_2\"}\ndump avatar/n_body_1/n_body1\n");
            // Dump 0 is at 3.3 seconds, before the first blink. Dump 1 is 0.8 seconds into the
            // action, and dump 2 follows the pose switch.
            var body = Obj(r, "n_body1");
            Assert.Contains("n_expression_smile=100", body[0]);
            Assert.DoesNotContain("blink_", body[0]);
            Assert.Contains("n_expression_wink_l=100", body[1]);
            Assert.Contains("n_expression_wink_l=100", Obj(r, "n_eyelash_l_1")[1]);
            // blink_r, read with a dot, must be between 90 and 101. The left eye is winking, so
            // there is no blink_l.
            Assert.InRange(float.Parse(body[1].Split(" blink_r=")[1].Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture), 90, 101);
            Assert.DoesNotContain("blink_l", body[1]);
            // n_idle_2 sets no expression.
            Assert.DoesNotContain("n_expression", body[2]);
        }

        [Fact]
        public void TalkingOpensTheMouthForAMoment()
        {
            var r = Run(One + "dummy_talk {\"volume\":85}\ndump avatar\nwait 0.3\ndump avatar/n_body_1/n_body1\n");
            // Volume 85 opens the mouth to 50 on both the body and the beard. It is closed again
            // 0.3 seconds later.
            Assert.Contains(" gape_01=50 gape_02=50 ", Obj(r, "n_body1")[0]);
            Assert.Contains(" gape_01=50 gape_02=50 ", Obj(r, "n_beard_1")[0]);
            Assert.DoesNotContain("gape", Obj(r, "n_body1")[1]);
        }

        [Fact]
        public void SeatedPosesBringTheirSeatAndAnEmptySeatStandsTheAvatarUp()
        {
            // n_idle_9 is refused. The armchair pose brings its seat. Choosing another seat, then
            // the empty one, follows.
            var r = Run(One + "dummy_switch_pose {\"resource_name\":\"n_idle_9\"}\ndummy_switch_pose {\"resource_name\":\"n_idle_armchair_2\"}\nwait 0.5\ndump avatar\n"
                + Item("p_chair_2_00", "seat") + "wait 0.5\ndump avatar/n_body_1\n"
                + Item("p_chair_empty", "seat") + "wait 0.2\ndump avatar\nwait 1.5\ndump avatar\n");
            // Only the unknown pose n_idle_9 is refused.
            Assert.Equal("{\"message\":\"No Available Resource\",\"error_code\":404}", r.SentState("dummy_default_error").Single());
            // The host is told which seat the armchair pose needs, which pose goes with the chosen
            // seat, and the standing idle once the seat is emptied.
            Assert.Equal(new[] { "{\"type_code\":\"SEAT\",\"resource_name\":\"p_chair_1_00\"}", "{\"type_code\":\"POSE\",\"resource_name\":\"n_idle_sidechair_1\"}", "{\"type_code\":\"POSE\",\"resource_name\":\"n_idle_1\"}" }, r.SentState("select_special_resource"));
            // Emptying the seat first plays the stand-up animation n_sidechair_stand, and n_idle_1
            // follows 1.5 seconds later.
            Assert.Equal(new[] { "n_idle_armchair_2", "n_idle_sidechair_1", "n_sidechair_stand", "n_idle_1" }, Obj(r, "n_body_1").Select(l => l.Split("animator=")[1]));
            Assert.Equal(new[] { "+ p_chair_1(Clone) euler=(0.00, 180.00, 0.00)", "+ p_chair_1(Clone) euler=(0.00, 180.00, 0.00)" }, Obj(r, "p_chair_1(Clone)"));
            // The armchair pose carries a sleep expression.
            Assert.Contains("n_expression_sleep=100", Obj(r, "n_body1")[0]);
        }

        [Fact]
        public void ActionsFireTheirTriggerAfterStandingUpAndUnknownOnesAreRefused()
        {
            // The unknown action is refused. The wave, sent while seated, first stands the avatar
            // up and then plays.
            var r = Run(One + "dummy_do_action {\"resource_name\":\"n_nothing\"}\ndummy_switch_pose {\"resource_name\":\"n_idle_armchair_1\"}\nwait 0.5\n"
                + "dummy_do_action {\"resource_name\":\"n_waving_gesture_enter\"}\nwait 0.2\ndump avatar/n_body_1\nwait 1\ndump avatar/n_body_1\n");
            Assert.Equal("{\"message\":\"No Available Resource\",\"error_code\":404}", r.SentState("dummy_default_error").Single());
            Assert.Equal(new[] { "+ n_body_1 animator=n_armchair_stand", "+ n_body_1 animator=n_waving_gesture_enter" }, Obj(r, "n_body_1"));
            // The wave's expression is set once it plays.
            Assert.Contains("n_expression_happy=100", Obj(r, "n_body1")[1]);
        }

        [Fact]
        public void ShotCutsGiveTheirCameraPriority()
        {
            var types = new[] { "preview", "whole_body", "init", "feature", "sit_face_feature" };
            var r = Run(One + string.Concat(types.Select(t => "shot_cut_dummy {\"type\":\"" + t + "\"}\ndump GameRoot/VircualCamera\n")) + "switch_category {\"type\":\"FACE\"}\ndump GameRoot/VircualCamera\n");
            // Each cut type gives its own camera, and the FACE category gives CM_FaceFeature.
            Assert.Equal(new[] { "CM_Preview", "CM_WholeBody", "CM_Init", "CM_Feature", "CM_SitFaceFeature", "CM_FaceFeature" }, Enumerable.Range(0, 6).Select(i => Live(r, i)));
            // Each of the six dumps lists seven cameras at priority 0 beside the live one.
            Assert.Equal(6 * 7, r.Lines.Count(l => l.EndsWith("priority=0")));
        }

        [Fact]
        public void LooksAreSavedResetRebuiltAndSwitched()
        {
            // Two looks are preloaded, the second in n_idle_2. The script switches to position 1,
            // creates a look, saves it red, paints it green, then resets.
            var r = Run("dummy_get_preload_info {\"dummy_defaults\":[$U," + User.Replace("n_top_1_00", "n_top_2_00").Replace("\"n_idle_1\"", "\"n_idle_2\"") + "]}\nwait 1\n"
                + "switch_dummy_type {\"position\":1}\ndump\ncreate_dummy {}\nwait 1\ndump\n"
                + "selected_resource_color {\"resource_type\":\"hairstyle\",\"hex_color\":\"#AA0000\"}\nsave_dummy {}\nwait 1\n"
                + "selected_resource_color {\"resource_type\":\"hairstyle\",\"hex_color\":\"#00BB00\"}\nreset_dummy {}\nwait 1\ndump avatar\n");
            var roots = r.Lines.Where(l => l.StartsWith("+ avatar") || l.StartsWith("- avatar")).ToList();
            // The first dump hides the first look and shows the second.
            Assert.Equal(new[] { "- avatar", "+ avatar", "+ avatar", "- avatar" }, roots.Take(4));
            // The second body in the dumps has the second look's idle.
            Assert.Contains("animator=n_idle_2", Obj(r, "n_body_1")[1]);
            // Exactly one screenshot path is reported.
            Assert.EndsWith("/screenshot.png\"}", r.SentState("screen_shot_file_path").Single());
            // n_top_1_00 shows up once. n_top_2_00, from the second look, appears four times
            // across the dumps.
            Assert.Single(Obj(r, "n_top_1_00"));
            Assert.Equal(4, Obj(r, "n_top_2_00").Count);
            // The reset brings back the saved red, not the later green. A single colour fills both
            // the base and the mask.
            Assert.Contains("(_BaseColor=#AA0000 _HairMaskColor=#AA0000)", Obj(r, "m_hairstyle_1").Last());
        }

        [Fact]
        public void DraggingTurnsTheAvatar()
        {
            var r = Run(One + "drag 100 0\ndump avatar\n");
            // A horizontal drag of 100 leaves the avatar at 310 degrees about y.
            Assert.Equal("+ avatar euler=(0.00, 310.00, 0.00)", Obj(r, "avatar").Single());
        }

        [Fact]
        public void AHigherPriorityInterruptsAndOthersWaitForIdle()
        {
            // The refused dressing animation (priority 2) leaves the running priority, so the next action still waits.
            var r = Run(One + Item("n_top_2_00", "top") + "dummy_do_action {\"resource_name\":\"n_waving_gesture_enter\"}\ndummy_do_action {\"resource_name\":\"n_admire_draw_heart\"}\n"
                + Item("n_bottom_2_00", "bottom") + "dummy_do_action {\"resource_name\":\"n_admire_draw_heart\"}\ndump avatar/n_body_1\nwait 2\ndummy_do_action {\"resource_name\":\"n_admire_draw_heart\"}\ndump avatar/n_body_1\n");
            // Exactly two requests are refused with status 400.
            Assert.Equal(Enumerable.Repeat("{\"message\":\"Unavailable Status\",\"error_code\":400}", 2), r.SentState("dummy_default_error"));
            // The wave plays first. The heart gesture plays only after the two-second wait.
            Assert.Equal(new[] { "+ n_body_1 animator=n_waving_gesture_enter", "+ n_body_1 animator=n_admire_draw_heart" }, Obj(r, "n_body_1"));
        }

        [Fact]
        public void ANewSuitUncoversWhatItNoLongerReplacesAndAChangedPieceKeepsItsChoice()
        {
            // The look starts with n_bottom_2_00. both makes a suit cover the top and bottom; top
            // makes it cover the top only.
            var both = """[{"resource_type":"top","resource_name":"n_top_1_00","color":""},{"resource_type":"bottom","resource_name":"n_bottom_1_00","color":""}]""";
            var top = both.Substring(0, both.IndexOf(",{")) + "]";
            var r = Run(One.Replace("$U", User.Replace("n_bottom_1_00", "n_bottom_2_00")) + Item("f_suit_2_00", "suit", repel: both) + "wait 0.5\ndump avatar\n"
                + Item("f_suit_1_00", "suit", repel: top) + "wait 0.5\ndump avatar\n" + Item("f_suit_2_00", "suit", repel: both) + "wait 0.5\ndump avatar\n"
                + Item("n_top_2_00", "top") + "wait 0.5\ndump avatar\n", version: "11400");
            // The top stays hidden through all three suits and shows only once a top is chosen.
            Assert.Equal(new[] { "- n_top_1_00", "- n_top_1_00", "- n_top_1_00", "+ n_top_2_00" }, Slot(r, "n_top_"));
            // Suit 1 covers only the top, so the bottom reappears. Suit 2 hides it again. Choosing
            // a top ends the suit and leaves the bottom shown.
            Assert.Equal(new[] { "- n_bottom_2_00", "+ n_bottom_2_00", "- n_bottom_2_00", "+ n_bottom_2_00" }, Slot(r, "n_bottom_"));
            Assert.Equal(new[] { "+ f_suit_2_00", "+ f_suit_1_00", "+ f_suit_2_00", "- f_suit_2_00" }, Slot(r, "f_suit_"));
        }

        [Fact]
        public void NamesSplitIntoBundleAndMeshAndColoursParse()
        {
            // The bundle name is the text before the second underscore. The mesh name drops the
            // last part, so n_top_1_00 gives n_top and n_top_1.
            Assert.Equal(new[] { "n_top", "n_top_1" }, AvatarUtil.GetMeshNameInfo("n_top_1_00"));
            Assert.Equal(new[] { "p_chair", "p_chair_2" }, AvatarUtil.GetMeshNameInfo("p_chair_2_00"));
            // A name with only one underscore throws.
            Assert.ThrowsAny<ArgumentOutOfRangeException>(() => AvatarUtil.GetMeshNameInfo("top_1"));
            var parts = new AvatarParts(null);
            Assert.Equal(new[] { UserData.Part.Beard, UserData.Part.FaceDecal, UserData.Part.Hairstyle, UserData.Part.None },
                new[] { "n_beard_1_00", "facedecal", "m_hairstyle_2_00", "p_chair_1_00" }.Select(parts.GetResPartType));
            Color32 c = AvatarUtil.HexToColor("F8CFC7");
            // A hex without # still parses, with alpha 255.
            Assert.Equal(new byte[] { 248, 207, 199, 255 }, new[] { c.r, c.g, c.b, c.a });
            var two = AvatarParts.ParseComposedColor("#AA0000,#00BB00,#0000CC");
            // Of three colours only the first two are used, as base and hair mask.
            Assert.Equal(new[] { "#AA0000", "#00BB00" }, new[] { two[UserData.ColorKeyEnum._BaseColor], two[UserData.ColorKeyEnum._HairMaskColor] });
            // A single colour fills every key.
            Assert.All(AvatarParts.ParseComposedColor("#123456").Values, v => Assert.Equal("#123456", v));
            var mouth = AvatarParts.ParseMouthColor("""{"mouthColor":"#FF0000","mouthColorIntensity":"0.8","mouthSmoothIntensity":"0.6"}""");
            Assert.Equal(new[] { "#FF0000", "0.8", "0.6" }, new[] { UserData.ColorKeyEnum._MouthColor, UserData.ColorKeyEnum._MouthColorIntensity, UserData.ColorKeyEnum._MouthSmoothIntensity }.Select(k => mouth[k]));
        }

        [Fact]
        public void UserDataFallsBackToEmptyPartsAndKeepsOnlyListedColours()
        {
            // A user with only some fields set. The parts it leaves out should fall back to their
            // empty or default resources, with no suit at all.
            var d = UserMgr.Instance.AnalysisUserData(JsonMapper.ToObject("""{"hairstyle":"h","hair_color_values":[],"skin_color_values":["#F8CFC7"],"beard":"b","beard_color_values":["#111111"],"eye_type":"eye_2","pose":"n_idle_2","seat":"p_chair_1_00","mouth_color_values":["{\"mouthColor\":\"#FF0000\",\"mouthColorIntensity\":\"1\",\"mouthSmoothIntensity\":\"0\"}"]}"""), new UserData.UserModeData());
            Assert.Equal(new[] { "h", null, "n_top_empty", "n_bottom_empty", "n_shoe_empty", "n_mask_empty", "n_headwear_empty", "n_eyelash_1_00", "n_eyebrow_1_00", "n_wing_empty", "b", "p_chair_1_00", "n_idle_2" },
                new[] { d.Hairstyle, d.Suit, d.Top, d.Bottom, d.Shoe, d.Mask, d.Headwear, d.Eyelash, d.Eyebrow, d.Wing, d.Beard, d.Seat, d.Pose });
            // Only beard and mouth colours are kept. The empty hair list adds nothing, and the
            // skin colour is dropped without a body.
            Assert.Equal(new[] { UserData.Part.Beard, UserData.Part.Mouth }, d.AvatarPartColors.Keys.OrderBy(p => p));
            Assert.Equal("#111111", d.AvatarPartColors[UserData.Part.Beard][UserData.ColorKeyEnum._HairMaskColor]);
            Assert.Equal("1", d.AvatarPartColors[UserData.Part.Mouth][UserData.ColorKeyEnum._MouthColorIntensity]);
            // Of the face fields given, only eye_type becomes blend-shape data.
            Assert.Equal(new Dictionary<string, string> { { "eye_type", "eye_2" } }, d.BlendShapesData);
            // With a body present, the skin colour is kept, and the second hair colour goes to the
            // mask.
            d = UserMgr.Instance.AnalysisUserData(JsonMapper.ToObject("""{"body":"n_body_1","skin_color_values":["#F8CFC7"],"hairstyle":"h","hair_color_values":["#1,#2"]}"""), new UserData.UserModeData());
            Assert.Equal("#F8CFC7", d.AvatarPartColors[UserData.Part.Body][UserData.ColorKeyEnum._BaseColor]);
            Assert.Equal("#2", d.AvatarPartColors[UserData.Part.Hairstyle][UserData.ColorKeyEnum._HairMaskColor]);
        }

        [Fact]
        public void CategoriesPickTheirCameraAndSeatedPosesTheSitCamera()
        {
            var names = new[] { "CM_Feature", "CM_SitFaceFeature", "CM_WholeBody", "CM_FaceFeature" };
            // Makes four virtual cameras in the test process for the manager's Init to use.
            var cams = names.Select(n => new GameObject(n).AddComponent<CinemachineVirtualCamera>()).ToList();
            try
            {
                CameraMgr.Instance.Init();
                string Pick(string type, string pose)
                {
                    CameraMgr.Instance.SwitchCategoryCamera(type, new BaseAvatar { CurrentPose = pose });
                    // The camera left at priority 1 is the one picked.
                    return cams.Single(c => c.Priority == 1).name;
                }
                // With a standing pose, hair and beard use the feature camera, face, eyelash and
                // mask the face camera, and the top the whole-body camera.
                Assert.Equal(new[] { "CM_Feature", "CM_Feature", "CM_FaceFeature", "CM_FaceFeature", "CM_FaceFeature", "CM_WholeBody" },
                    new[] { "HAIR", "BEARD", "FACE", "EYELASH", "MASK", "TOP" }.Select(t => Pick(t, "n_idle_1")));
                // With a seated pose, head categories use the sitting face camera, while the shoe
                // keeps the whole-body one.
                Assert.Equal(new[] { "CM_SitFaceFeature", "CM_SitFaceFeature", "CM_WholeBody" },
                    new[] { "HAIR", "NOSE", "SHOE" }.Select(t => Pick(t, "n_idle_sidechair_1")));
            }
            finally
            {
                foreach (var c in cams) UnityEngine.Object.DestroyImmediate(c.gameObject);
                // The manager is a static singleton in this process, so it is disposed after its
                // cameras are destroyed.
                CameraMgr.Instance.Dispose();
            }
        }
    }
}
