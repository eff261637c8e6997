// The voice room (scene "2"): seats, PK hearts, gifts, emoticons, guide, talk, seat effects and seat interactions, driven through the host; then the rules they rest on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Avatar;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test drives a host session by script and checks what the room shows and sends. The
    /// script always begins with Seats(), so the scene and the seats exist before any room command.
    /// It goes on with dummy_* messages, `wait` pauses, `tap`/`hold`/`resume` input, `dump` of a
    /// node tree and `quit`. HostRun.Start runs it. Assertions then read run.Sent (messages to the
    /// host), run.Log, and run.Lines, where dumps print each node indented and marked "+" when
    /// active, "-" when inactive. The rule tests at the end build GameRoomMgr, RoomTalkMgr,
    /// SeatEffect and RoomSeatinteraction directly and reach non-public members through reflection.
    /// </summary>
    public class RoomTests : TempFiles
    {
        /// <summary>
        /// Prefix joined with "Seat_3/Seat_3/topNodel" or "Seat_n" so a dump covers one seat's
        /// subtree.
        /// </summary>
        private const string Root = "GameRoot/GameRoomRoot/";
        /// <summary>
        /// Starts with a comma so it can be spliced into a member object after "nick"; its pose
        /// n_idle_1 is the animator state the talk test expects seat 5's body to return to.
        /// </summary>
        private const string Avatar = ",\"user_dummy_info\":{\"body\":\"n_body_1\",\"suit\":\"n_suit_empty\",\"hairstyle\":\"m_hairstyle_1_00\",\"top\":\"n_top_1_00\",\"bottom\":\"n_bottom_1_00\",\"shoe\":\"n_shoe_1_00\",\"beard\":\"n_beard_1_00\",\"pose\":\"n_idle_1\",\"face_type\":\"face_1\",\"eye_type\":\"eye_1\",\"mouth_type\":\"mouth_1\",\"nose_type\":\"nose_1\"}";

        /// <summary>Seat 2 locked, seat 3 user 2003 (CP effect 2, muted), seat 5 user 2005 (Arabic nick, seat effect 6, speaker off), seat 6 user 2006 (no effect); the rest empty.</summary>
        private static string Seats(string version = "10700") =>
            "dummy_scene {\"is_net_debug\":\"2\",\"version_x_code\":\"" + version + "\",\"scene\":\"2\",\"user_id\":\"1001\"}\nwait 1\n" +
            "dummy_load_all_seats_info {\"seats\":[" + string.Join(",", Enumerable.Range(0, 9).Select(i =>
                i == 3 ? Member(3, 5, "2003", "2", "LongNickname123")
                : i == 5 ? Member(5, 6, "2005", "6", "مرحبا بالعالم الجميل")
                : i == 6 ? Member(6, 1, "2006", "0", "Six")
                : "{\"index\":" + i + ",\"status\":" + (i == 2 ? 3 : 1) + "}")) + "]}\nwait 2\n";

        /// <summary>A seat with a member and the member's avatar, as the host sends it.</summary>
        private static string Member(int i, int status, string uid, string useid, string nick) =>
            "{\"index\":" + i + ",\"status\":" + status + ",\"member\":{\"uid\":\"" + uid + "\",\"useid\":\"" + useid + "\",\"nick\":\"" + nick + "\"" + Avatar + "}}";

        /// <summary>
        /// Writes a small PNG-signed file and returns its file URI, so image URLs in the scripts
        /// load from disk. Its IHDR width and height fields hold 64 and 32 big-endian, which is the
        /// "sprite=64x32" that the dumps are checked for.
        /// </summary>
        private static string Png()
        {
            // HostRun.Temp supplies a fresh path with this prefix and extension, so tests that
            // call Png() more than once get separate files.
            string path = HostRun.Temp("room-icon-", ".png");
            // Only the first 24 bytes are set below; the remaining 9 stay zero.
            var b = new byte[33];
            new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 64, 0, 0, 0, 32 }.CopyTo(b, 0);
            File.WriteAllBytes(path, b);
            return new Uri(path).AbsoluteUri;
        }

        /// <summary>
        /// Returns the nth dump line whose name, after the indent and the +/- marker are trimmed,
        /// starts with `name`. Seats are dumped in order 0 to 8, so for a node found once per seat,
        /// nth is the seat index. A second dump continues the count (9 + n), and a third does too
        /// (18 + n). A trailing space in the name, as in "icon " or "spine ", keeps it from also
        /// matching "iconX" or "spine_2". ElementAt throws when there are too few matches.
        /// </summary>
        private static string Line(HostRun run, string name, int nth = 0) => run.Lines.Where(l => l.TrimStart(' ', '+', '-').StartsWith(name)).ElementAt(nth);

        /// <summary>
        /// The room reports loading progress to the host, and the basic data and the seats are
        /// requested between 27% and 34%.
        /// </summary>
        [Fact]
        public void EnteringLoadsTheHolderClosesLoadingAndShowsTheRoomBackground()
        {
            string png = Png();
            var run = HostRun.Start(Seats() + "dummy_voice_room_basic_data {\"normal_bg\":\"" + png + "\",\"dynamic_bg\":\"" + png + "\"}\nwait 1\ndump GameRoot/Canvas/VideoPlayer\ndump GameRoot/Canvas/BackgroundImg\nquit\n");
            var sent = run.Sent;
            // Index of the first sent message carrying "percent":p followed by a comma, so 10 does
            // not also match 100.
            int percent(int p) => sent.FindIndex(l => l.Contains("\"percent\":" + p + ","));
            // Index of the first sent message whose name is followed by a space, as a request is
            // sent as "name payload".
            int state(string s) => sent.FindIndex(l => l.StartsWith(s + " "));
            Assert.True(percent(27) < state("dummy_voice_room_basic_data") && state("dummy_voice_room_basic_data") < state("dummy_load_all_seats_info"));
            Assert.True(state("dummy_load_all_seats_info") < percent(34) && percent(34) < percent(100));
            int done = percent(100);
            // The two completion notices must be the very next messages after the 100% report, in
            // this order.
            Assert.Equal(new[] { "notifyGameLoadCompleted {}", "notifyGameStarted {}" }, sent.Skip(done + 1).Take(2));
            Assert.Contains(run.Log, l => l.Contains("房间内热更新开始"));
            // dynamic_bg goes to the video player, which shows through a RawImage.
            Assert.Equal("+ VideoPlayer video=" + png + " playing [RawImage]", run.Lines.First(l => l.Contains("VideoPlayer")));
            // normal_bg is loaded as a sprite of the PNG's size.
            Assert.Contains("Background !Image sprite=64x32", Line(run, "Background "));
            // A video that cannot be prepared leaves the player free for the next one.
            string missing = new Uri(HostRun.Temp("room-video-", ".mp4")).AbsoluteUri;
            // A second basic-data message follows the failed video, and the player must take it
            // up.
            var again = HostRun.Start(Seats() + "dummy_voice_room_basic_data {\"normal_bg\":\"" + png + "\",\"dynamic_bg\":\"" + missing + "\"}\nwait 1\n" +
                "dummy_voice_room_basic_data {\"normal_bg\":\"" + png + "\",\"dynamic_bg\":\"" + png + "\"}\nwait 1\ndump GameRoot/Canvas/VideoPlayer\nquit\n");
            Assert.Equal("+ VideoPlayer video=" + png + " playing [RawImage]", again.Lines.First(l => l.Contains("VideoPlayer")));
        }

        /// <summary>
        /// Seat 2 is locked (status 3), seats 3, 5 and 6 have members, and the other seats are
        /// empty.
        /// </summary>
        [Fact]
        public void AllSeatsPlaceHoldersWithLocksNicksAndVoiceBadges()
        {
            var run = HostRun.Start(Seats() + "dump GameRoot/GameRoomRoot\nquit\n");
            // Each seat node appears exactly once, at the first indent under the room root.
            for (int i = 0; i < 9; i++) Assert.Equal("  + Seat_" + i, run.Lines.Single(l => l == "  + Seat_" + i));
            // The third lock line is seat 2 (locked, shown) and the second is seat 1 (hidden).
            Assert.StartsWith("+ lock", Line(run, "lock", 2).Trim());
            Assert.StartsWith("- lock", Line(run, "lock", 1).Trim());
            // The add marker shows on empty seat 1 and is hidden on occupied seat 3.
            Assert.StartsWith("+ addNode", Line(run, "addNode", 1).Trim());
            Assert.StartsWith("- addNode", Line(run, "addNode", 3).Trim());
            // Long nicks are cut to 8 characters plus "...": "LongNickname123" becomes
            // "LongNick...".
            Assert.Contains("nickName text=\"LongNick...\"", Line(run, "nickName", 3));
            // Member status picks the badge: 5 gives voicestagebg2 and 6 gives voicestagebg1,
            // while seat 6 (status 1) has its badge hidden.
            Assert.Contains("sprite=voicestagebg2", Line(run, "voicestatebg", 3));
            // An Arabic nick is also cut to 8 characters, but the characters are reversed and the
            // dots come first.
            Assert.Contains("nickName text=\"...اب ابحرم\"", Line(run, "nickName", 5));
            Assert.Contains("sprite=voicestagebg1", Line(run, "voicestatebg", 5));
            Assert.StartsWith("- voicestatebg", Line(run, "voicestatebg", 6).Trim());
            // seat effects by useid
            Assert.StartsWith("+ CPSpine", Line(run, "CPSpine", 3).Trim());
            // useid 2 shows the CP spine spine_2 with its cp_Material.
            Assert.Equal("+ spine_2 [SkeletonGraphic animation skin=- mat=cp_Material]", Line(run, "spine_2", 3).Trim());
            // SeatSpine and SeatSpineRoot both match "SeatSpine", so seat n's first match is at
            // 2n; seat 3's CP effect leaves the seat spine hidden.
            Assert.StartsWith("- SeatSpine", Line(run, "SeatSpine", 3 * 2).Trim());
            Assert.StartsWith("+ SeatSpine", Line(run, "SeatSpine", 5 * 2).Trim());
            // useid 6 maps to qian, as in UseidPicksTheSeatEffect.
            Assert.Equal("+ SeatSpineRoot [SkeletonGraphic animation skin=- mat=qian_Material]", Line(run, "SeatSpineRoot", 5).Trim());
            // useid 0 shows neither effect.
            Assert.StartsWith("- CPSpine", Line(run, "CPSpine", 6).Trim());
            Assert.StartsWith("- SeatSpine", Line(run, "SeatSpine", 6 * 2).Trim());
            // the init-finished notice registers the other listeners and asks for the seats again
            Assert.Equal(2, run.SentState("dummy_load_all_seats_info").Count);
        }

        [Fact]
        public void OneSeatChangeUpdatesThatSeatAlone()
        {
            var run = HostRun.Start(Seats() + "dummy_change_seat {\"seat\":{\"index\":3,\"status\":1}}\n" +
                "dummy_change_seat {\"seat\":" + Member(4, 1, "2004", "3", "Four") + "}\nwait 0.5\ndump GameRoot/GameRoomRoot\n" +
                // seat 7 loads effect 7 while seat 8 takes the cached effect 6; seat 1 asks for effect 8 and empties at once; seat 3 gets a new user, then the old one talks
                "dummy_change_seat {\"seat\":" + Member(7, 1, "2007", "7", "Seven") + "}\ndummy_change_seat {\"seat\":" + Member(8, 1, "2008", "6", "Eight") + "}\n" +
                "dummy_change_seat {\"seat\":" + Member(1, 1, "2001", "8", "One") + "}\ndummy_change_seat {\"seat\":{\"index\":1,\"status\":1}}\n" +
                "dummy_change_seat {\"seat\":" + Member(3, 1, "2009", "0", "Nine") + "}\nwait 1\n" +
                "dummy_change_seat {\"seat\":" + Member(0, 1, "2010", "6", "Ten") + "}\ndummy_talk {\"user_id\":\"2003\",\"volume\":\"70\"}\nwait 1\ndump GameRoot/GameRoomRoot\nquit\n");
            // The first dump: seat 3 was sent back to status 1 without a member, so it shows the
            // add marker, clears and hides its nick, and drops the CP spine.
            Assert.StartsWith("+ addNode", Line(run, "addNode", 3).Trim());
            Assert.StartsWith("- nickName text=\"\"", Line(run, "nickName", 3).Trim());
            Assert.StartsWith("- CPSpine", Line(run, "CPSpine", 3).Trim());
            // Seat 4 fills with useid 3, which shows spine_3.
            Assert.StartsWith("- addNode", Line(run, "addNode", 4).Trim());
            Assert.Contains("nickName text=\"Four\"", Line(run, "nickName", 4));
            Assert.StartsWith("+ spine_3", Line(run, "spine_3", 4).Trim());
            // Seat 5 got no change message, so it is the same as before.
            Assert.Contains("nickName text=\"...اب ابحرم\"", Line(run, "nickName", 5));
            // The second dump: seat 0 (9 + 0) took useid 6 and plays qian.
            Assert.Equal("+ SeatSpineRoot [SkeletonGraphic animation skin=- mat=qian_Material]", Line(run, "SeatSpineRoot", 9).Trim());
            // Seat 1 (9 + 1) asked for useid 8 and was emptied at once, so its root keeps no
            // animation or material.
            Assert.Equal("+ SeatSpineRoot [SkeletonGraphic]", Line(run, "SeatSpineRoot", 9 + 1).Trim());
            // Seat 3 (9 + 3) now holds user 2009, so talk from 2003 leaves its spine hidden and
            // unanimated.
            Assert.Equal("- spine [SkeletonGraphic]", Line(run, "spine ", 9 + 3).Trim());
        }

        [Fact]
        public void TapAndLongPressOnASeatReportToTheHost()
        {
            var run = HostRun.Start(Seats() + "tap Seat_3\nhold Seat_3\nhold Seat_1\nquit\n");
            // A tap sends the seat index as a string, and the hold on empty seat 1 sends nothing,
            // so only one long click is reported.
            Assert.Equal(new[] { "{\"click_position\":\"3\"}" }, run.SentState("dummy_click_seat"));
            var longClick = LitJson.JsonMapper.ToObject(run.SentState("dummy_long_click").Single());
            // The long click names the seat, the seated user's id and the press location.
            Assert.Equal(3, (int)longClick["seat_index"]);
            Assert.Equal(2003, (int)longClick["target_id"]);
            Assert.True(longClick.Keys.Contains("location_x") && longClick.Keys.Contains("location_y"));
        }

        /// <summary>
        /// PK: the red team is seats 1 and 3, and the blue team is seats 5 and 4. The heart list is
        /// indexed by seat.
        /// </summary>
        [Fact]
        public void PkColoursTeamsShowsHeartsAndEndsClean()
        {
            var run = HostRun.Start(Seats() + "dummy_start_pk {\"red_team\":[1,3],\"blue_team\":[5,4]}\nwait 0.3\n" +
                "dummy_update_heart_values {\"status\":1,\"seat_heart_values\":[{\"heart_value\":\"0\"},{\"heart_value\":\"1\"},{\"heart_value\":\"2\"},{\"heart_value\":\"30\"},{\"heart_value\":\"4\"},{\"heart_value\":\"50\"}]}\nwait 0.3\n" +
                "dump GameRoot/Canvas/pkStart\ndump GameRoot/GameRoomRoot\ndummy_end_pk {}\nwait 0.3\ndump GameRoot/GameRoomRoot\nquit\n");
            Assert.StartsWith("+ pkStart", run.Lines.First(l => l.Contains("pkStart")));
            // Seat 3 is red, so it shows a red heart with its value "30" and a pink icon.
            Assert.Contains("+ heartParentNode", Line(run, "heartParentNode", 3));
            Assert.Contains("heartIcon sprite=heartred", Line(run, "heartIcon", 3));
            Assert.Contains("heartTxt [TextMeshProUGUI \"30\"]", Line(run, "heartTxt", 3));
            Assert.Contains("icon sprite=pink", Line(run, "icon ", 3));
            // Seat 5 is blue.
            Assert.Contains("heartIcon sprite=heartblue", Line(run, "heartIcon", 5));
            Assert.Contains("icon sprite=blue", Line(run, "icon ", 5));
            // Seat 4 is on the blue team but has no member, so its hearts stay hidden.
            Assert.StartsWith("- heartParentNode", Line(run, "heartParentNode", 4).Trim());
            // After end_pk (second dump, 9 + n), the heart text is cleared, the heart node is
            // hidden and the icons return to white.
            Assert.Contains("heartTxt [TextMeshProUGUI \"\"]", Line(run, "heartTxt", 9 + 3));
            Assert.Contains("icon sprite=white", Line(run, "icon ", 9 + 5));
            Assert.StartsWith("- heartParentNode", Line(run, "heartParentNode", 9 + 3).Trim());
            // A first blue team (its sprite not loaded yet) ends in the frame it starts; then a seat of the red team talks.
            var again = HostRun.Start(Seats() + "dummy_start_pk {\"red_team\":[3],\"blue_team\":[]}\nwait 0.3\ndummy_end_pk {}\nwait 0.3\n" +
                "dummy_start_pk {\"red_team\":[3],\"blue_team\":[5]}\ndummy_end_pk {}\nwait 0.5\ndummy_talk {\"user_id\":\"2003\",\"volume\":\"70\"}\nwait 0.1\ndump GameRoot/GameRoomRoot\nquit\n");
            // Seat 5 must be white again even though its blue sprite was still loading when the PK
            // ended.
            Assert.Contains("icon sprite=white", Line(again, "icon ", 5));
            Assert.Equal("+ spine [SkeletonGraphic - skin=B]", Line(again, "spine ", 3).Trim());
        }

        /// <summary>
        /// With version 10900, display_type chooses the heart. Empty objects stand for seats
        /// without a value.
        /// </summary>
        [Fact]
        public void HeartDisplayTypesFromVersion10900()
        {
            string Hearts(int status, string type3, string type5) => "dummy_update_heart_values {\"status\":" + status + ",\"seat_heart_values\":[{},{},{},{\"heart_value\":\"3\",\"display_type\":\"" + type3 +
                "\"},{},{\"heart_value\":\"5\",\"display_type\":\"" + type5 + "\"}]}\nwait 0.3\ndump GameRoot/GameRoomRoot\n";
            var run = HostRun.Start(Seats("10900") + Hearts(1, "1", "1") + Hearts(1, "1", "7") + Hearts(2, "2", "1") + "quit\n");
            // Under status 1, type 1 gives a blue heart on both seats.
            Assert.Contains("+ heartIcon sprite=heartblue", Line(run, "heartIcon", 3));
            Assert.Contains("+ heartIcon sprite=heartblue", Line(run, "heartIcon", 5));
            // Under status 1, type 7 on seat 5 gives a red heart.
            Assert.Contains("+ heartIcon sprite=heartred", Line(run, "heartIcon", 9 + 5));
            // Under status 2, type 2 on seat 3 shows gamePkheartIcon in place of heartIcon. Type 1
            // on seat 5 keeps the plain heart node.
            Assert.Contains("+ gamePkheartIcon", Line(run, "gamePkheartIcon", 18 + 3));
            Assert.Contains("- heartIcon", Line(run, "heartIcon", 18 + 3));
            Assert.Contains("- gamePkheartIcon", Line(run, "gamePkheartIcon", 18 + 5));
            Assert.Contains("+ heartParentNode", Line(run, "heartParentNode", 18 + 5));
        }

        [Fact]
        public void GiftIconRunsOnSenderAndTargets()
        {
            // Target 9999 has no seat, so only sender seat 3 and target seat 5 are checked.
            var run = HostRun.Start(Seats() + "dummy_seat_gift_animation {\"sender_id\":\"2003\",\"icon_url\":\"" + Png() + "\",\"target_ids\":[\"2005\",\"9999\"]}\nwait 0.5\n" +
                "dump GameRoot/GameRoomRoot\nwait 2.5\ndump GameRoot/GameRoomRoot\nquit\n");
            // At 0.5 s, both seats show the gift icon.
            Assert.StartsWith("+ animIcon sprite=64x32", Line(run, "animIcon", 3).Trim());
            Assert.StartsWith("+ animIcon sprite=64x32", Line(run, "animIcon", 5).Trim());
            // At 3 s, seat 3's icon is hidden and fully transparent, while seat 5's is still shown
            // and opaque.
            Assert.Equal("- animIcon sprite=64x32 color=RGBA(1.000, 1.000, 1.000, 0.000)", Line(run, "animIcon", 9 + 3).Trim());
            Assert.Equal("+ animIcon sprite=64x32 color=RGBA(1.000, 1.000, 1.000, 1.000)", Line(run, "animIcon", 9 + 5).Trim());
        }

        [Fact]
        public void EmoticonShowsForThreeSecondsOneAtATime()
        {
            string png = Png();
            string emo = "dummy_play_emoticon {\"user_id\":\"2003\",\"emoticon_url\":\"" + png + "\"}\n";
            // The two dumps fall at 0.5 s and 3.2 s, before and after the three seconds.
            var run = HostRun.Start(Seats() + emo + "wait 0.5\ndump " + Root + "Seat_3/Seat_3/topNodel\nwait 2.7\ndump " + Root + "Seat_3/Seat_3/topNodel\nquit\n");
            Assert.StartsWith("+ emoobj", Line(run, "emoobj").Trim());
            Assert.Contains("emoicon sprite=64x32", Line(run, "emoicon"));
            Assert.StartsWith("- emoobj", Line(run, "emoobj", 1).Trim());
        }

        [Fact]
        public void GuideOnAnEmptySeatPlaysUpseat()
        {
            // Seat 4 is empty and seat 3 is occupied.
            var run = HostRun.Start(Seats() + "dummy_show_guide {\"seat_index\":4}\ndummy_show_guide {\"seat_index\":3}\nwait 0.5\ndump GameRoot/GameRoomRoot\nquit\n");
            // Only the empty seat plays upseat, with animation anima_G.
            Assert.Equal("+ upseat [SkeletonGraphic anima_G skin=-]", Line(run, "upseat", 4).Trim());
            Assert.Equal("- upseat [SkeletonGraphic]", Line(run, "upseat", 3).Trim());
        }

        [Fact]
        public void GiftBoxAndBombsFromAScreenCorner()
        {
            // Sender 9 has no seat.
            var run = HostRun.Start(Seats() + "dummy_seat_interaction {\"interaction_id\":\"specialint7\",\"send_id\":\"9\",\"target_id\":\"2003\"}\n" +
                "dummy_seat_interaction {\"interaction_id\":\"specialint1\",\"send_id\":\"9\",\"target_id\":\"2003\"}\nwait 0.5\n" +
                "dump " + Root + "Seat_3/Seat_3/topNodel\nwait 1\ndump " + Root + "Seat_3/Seat_3/topNodel\nwait 2\ndump " + Root + "Seat_3/Seat_3/topNodel\nquit\n");
            // At 0.5 s the gift box is cloned under seat 3's top node but not yet animating. At
            // 1.5 s it animates, and at 3.5 s it is hidden.
            Assert.Equal("+ GiftBox(Clone) [SkeletonGraphic]", Line(run, "GiftBox").Trim());
            Assert.Equal("+ GiftBox(Clone) [SkeletonGraphic animation skin=-]", Line(run, "GiftBox", 1).Trim());
            Assert.StartsWith("- GiftBox(Clone)", Line(run, "GiftBox", 2).Trim());
            // specialint1 creates no Love node here.
            Assert.DoesNotContain(run.Lines, l => l.Contains("Love"));
        }

        [Fact]
        public void AvatarsOnSeatsTalkActAndTakeInteractions()
        {
            // Reports under a second apart, so no second of the window is silent.
            string talk = "dummy_talk {\"user_id\":\"2003\",\"volume\":\"55\"}\nwait 0.8\n";
            // Volume 20 is followed by three reports at 55 and one at 70, which fills the window
            // with values above 50.
            var run = HostRun.Start(Seats() + "dummy_talk {\"user_id\":\"2003\",\"volume\":\"20\"}\n" + talk + talk + talk +
                "dummy_talk {\"user_id\":\"2003\",\"volume\":\"70\"}\nwait 0.1\ndump " + Root + "Seat_3\n" +
                "dummy_do_action {\"resource_name\":\"nope\",\"user_id\":\"2005\",\"feedback\":1}\n" +
                "dummy_seat_interaction {\"interaction_id\":\"specialint6\",\"send_id\":\"2003\",\"target_id\":\"2005\"}\nwait 1\ndump " + Root + "Seat_5\nquit\n");
            // The window of values above 50 puts seat 3's body into the general-talk animation,
            // the PlayStandGeneralTalkSpine rule below.
            Assert.Contains("n_body_1 animator=n_stand_generaltalk", Line(run, "n_body_1"));
            Assert.Equal("+ spine [SkeletonGraphic - skin=B]", Line(run, "spine ").Trim());
            // An unknown resource name is answered with a 404 error message to the host.
            Assert.Contains("dummy_default_error {\"message\":\"No Available Resource\",\"error_code\":404}", run.Sent);
            // specialint6 from seat 3 to seat 5 spawns the tomato effect.
            Assert.StartsWith("+ TomatoVfx(Clone)", Line(run, "TomatoVfx").Trim());
            // After a second, seat 5's body is back in the pose from its avatar data.
            Assert.Contains("n_body_1 animator=n_idle_1", Line(run, "n_body_1", 1));
        }

        [Fact]
        public void ResumeAsksForTheSeatsNowAndAfterHalfASecond()
        {
            var run = HostRun.Start(Seats() + "resume\ndump GameRoot/Canvas/skewypos\nwait 0.6\nquit\n");
            // Takes the three lines from the second line after notifyGameStarted on, skipping
            // load-progress lines.
            var tail = run.Lines.Skip(run.Lines.FindIndex(l => l.StartsWith("> notifyGameStarted")) + 2).Where(l => !l.Contains("load_percent")).Take(3);
            // Resume sends one seat request at once and another after about half a second, with
            // the canvas node shown in between.
            Assert.Equal(new[] { "> dummy_load_all_seats_info \"\"", "+ skewypos", "> dummy_load_all_seats_info \"\"" }, tail);
        }

        // ---- rules ----

        private static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);

        [Fact]
        public void SeatPositionsParseFromConfig()
        {
            // Application.streamingAssetsPath is static, so the path set here stays for every
            // later test in the process.
            Application.streamingAssetsPath = Path.Combine(Host.Driver.Root, "Avatar", "StreamingAssets");
            var room = new GameRoomMgr();
            Assert.Equal(new Vector3(0.9f, 0.6f, 0), room.GetModeNodePosByIndex(3));
            Assert.Equal(new Vector3(-2.7f, -1.4f, 0), room.GetModeNodePosByIndex(5));
            // An index past the configured seats gives the zero vector.
            Assert.Equal(Vector3.zero, room.GetModeNodePosByIndex(9));
        }

        [Fact]
        public void VoiceBadgeAndArabicRules()
        {
            var room = new GameRoomMgr();
            // The status index picks the badge: 5 and 7 give voicestagebg2, 6 gives voicestagebg1,
            // and 0 to 4 give none.
            Assert.Equal(new[] { "", "", "", "", "", "voicestagebg2", "voicestagebg1", "voicestagebg2" }, Enumerable.Range(0, 8).Select(room.SetCurVoiceState));
            Assert.True(room.ContainsArabic("abc مرحبا"));
            Assert.False(room.ContainsArabic("abc"));
        }

        [Fact]
        public void TalkWindowShiftsAndRulesPickTheAction()
        {
            var talk = new RoomTalkMgr();
            talk.Init();
            // Each report pushes a volume into the seat's three-slot window and drops the oldest:
            // {0,0,0} becomes {0,0,35}, then {0,35,20}.
            talk.PlayTalkAction(null, 35, 2);
            talk.PlayTalkAction(null, 20, 2);
            var windows = (List<List<float>>)typeof(RoomTalkMgr).GetField("_seatDecibelLst", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(talk);
            Assert.Equal(new List<float> { 0, 35, 20 }, windows[2]);
            // The window of seat 1 is untouched by reports for seat 2.
            Assert.Equal(new List<float> { 0, 0, 0 }, windows[1]);
            // A seat silent for one second: the window shifts left and the newest slot is 0.
            EngineLoop.RunFrames(60);
            var last = (List<float>)typeof(RoomTalkMgr).GetField("_lastExecutionTime", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(talk);
            // Backdates seat 2's last report by 1.5 s so the check treats it as silent.
            last[2] = Time.realtimeSinceStartup - 1.5f;
            // The check is a coroutine; it is stepped by hand, twice, to run one pass.
            var tick = (System.Collections.IEnumerator)Call(talk, "IECheckReceiveMSG");
            tick.MoveNext();
            tick.MoveNext();
            Assert.Equal(new List<float> { 35, 20, 0 }, windows[2]);
            bool Rule(string name, float a, float b, float c) => (bool)Call(talk, name, a, b, c);
            // Each rule takes the three window values oldest first. (5,0,40) and (0,40,5) qualify
            // as chat, but (0,45,5) does not.
            Assert.True(Rule("PlayStandChatSpine", 5, 0, 40));
            Assert.True(Rule("PlayStandChatSpine", 0, 40, 5));
            Assert.False(Rule("PlayStandChatSpine", 0, 45, 5));
            Assert.True(Rule("PlayStandListenSpine", 5, 40, 0));
            // A first value of 11 qualifies for chat-listen, but 10 does not.
            Assert.True(Rule("PlayChatListenSpine", 11, 20, 39));
            Assert.False(Rule("PlayChatListenSpine", 10, 20, 39));
            // General talk needs every value above 50, so 51 qualifies and 50 does not.
            Assert.True(Rule("PlayStandGeneralTalkSpine", 51, 60, 70));
            Assert.False(Rule("PlayStandGeneralTalkSpine", 50, 60, 70));
            // With this field set to 0.5, the same window no longer qualifies, so the rule also
            // depends on this field.
            typeof(RoomTalkMgr).GetField("_talkAction_50_3", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(talk, 0.5f);
            Assert.False(Rule("PlayStandGeneralTalkSpine", 51, 60, 70));
        }

        [Fact]
        public void UseidPicksTheSeatEffect()
        {
            var effect = new SeatEffect();
            // ids 5 to 12 map to named effects; 4 and 13 give an empty name.
            Assert.Equal(new[] { "", "jgd", "qian", "qipao", "yinfu", "guangxian", "liuguangjian", "yumao", "chibang", "" },
                Enumerable.Range(4, 10).Select(id => (string)Call(effect, "GetSeatSpineDataName", id)));
        }

        [Fact]
        public void ThrownPropsFollowAParabola()
        {
            // The curve runs from the origin to (0,-335,-2) in 60 steps, so there are 61 points
            // with both ends exact.
            var path = (Vector3[])Call(new RoomSeatinteraction(), "GenerateParabolicCurve", Vector3.zero, new Vector3(0, -335, -2), 1f);
            Assert.Equal(61, path.Length);
            Assert.Equal(Vector3.zero, path[0]);
            Assert.Equal(new Vector3(0, -335, -2), path[60]);
            // The middle points fit the straight line plus 4·250·t·(1−t): at t = 0.5, −167.5 + 250
            // = 82.5, and at t = 1/3, −111.667 + 222.222 = 110.556.
            Assert.Equal(82.5f, path[30].y, 3);
            Assert.Equal(110.556f, path[20].y, 2);
        }
    }
}
