// Resource downloads against the resource server stand-in: a single part in the make-up view, the room's hot update, HotfixMgr's list calls; then the rules they rest on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Avatar;
using UnityEngine.Networking;
using Xunit;

namespace Game.Tests
{
    public class DownloadTests : TempFiles
    {
        /// <summary>
        /// This is the resource server's file tree for version 101, and downloaded copies are
        /// compared against it byte for byte.
        /// </summary>
        private static readonly string Server = Path.Combine(Host.Driver.Root, "stubs", "Host", "resources", "1.0.0.1", "101", "assetbundles");
        private const string Face = "\"face_type\":\"face_1\",\"eye_type\":\"eye_1\",\"mouth_type\":\"mouth_1\",\"nose_type\":\"nose_1\",\"pose\":\"n_idle_1\"";

        /// <summary>
        /// This gives the Base64 of the MD5 digest, the same form the downlist lines carry; for
        /// example, "abc" gives kAFQmDzST7DWlj99KOF/cg==.
        /// </summary>
        private static string Md5(string path) => Convert.ToBase64String(MD5.HashData(File.ReadAllBytes(path)));

        private static string Scene(string scene, string debug) =>
            "dummy_scene {\"is_net_debug\":\"" + debug + "\",\"version_x_code\":\"10700\",\"scene\":\"" + scene + "\",\"user_id\":\"1001\"}\nwait 1\n";

        /// <summary>The host picks a top; the first download takes a while of real time (the first request in the process), so the script waits long.</summary>
        private static string Item(string name, string url, string md5) =>
            "selected_resource_items {\"resource_name\":\"" + name + "\",\"resource_type\":\"top\",\"resource_url\":\"" + url + "\",\"resource_md5\":\"" + md5 + "\",\"type_code\":\"2\",\"color\":\"\"}\nwait 10\n";

        [Fact]
        public void APartNotOnThePhoneIsDownloadedThenApplied()
        {
            // The md5 is computed from the server's own copy, so the download's check against it
            // can pass.
            string url = "https://static.example/test/resources/1.0.0.1/ios/101/assetbundles/parts/n_top_3_00", md5 = Md5(Path.Combine(Server, "parts", "n_top_3_00"));
            // The same item is picked twice, so the second check finds the part already on disk.
            // The third item points at version 102 and n_top_4_00 but keeps n_top_3_00's md5, and
            // that download is expected to fail.
            var run = HostRun.Start(Scene("1", "1") +
                "user_dummy_info {\"user_dummy_info\":{\"body\":\"n_body_1\",\"hairstyle\":\"m_hairstyle_1_00\",\"top\":\"n_top_1_00\",\"bottom\":\"n_bottom_1_00\",\"shoe\":\"n_shoe_1_00\",\"beard\":\"n_beard_1_00\",\"suit\":\"n_suit_empty\"," + Face + "}}\nwait 2\n" +
                Item("n_top_3_00", url, md5) + Item("n_top_3_00", url, md5) + "dump\n" +
                Item("n_top_4_00", url.Replace("/101/", "/102/").Replace("n_top_3", "n_top_4"), md5) + "quit\n");
            // There is one exist check per picked item, in order: 0 before the first download, 1
            // after it, and 0 for the missing n_top_4_00.
            Assert.Equal(new[] { "{\"type_code\":\"2\",\"resource_name\":\"n_top_3_00\",\"exist\":0}", "{\"type_code\":\"2\",\"resource_name\":\"n_top_3_00\",\"exist\":1}",
                "{\"type_code\":\"2\",\"resource_name\":\"n_top_4_00\",\"exist\":0}" }, run.SentState("check_resource_exist"));
            // Only two progress reports are expected: 100 for the first download and -1 for the
            // failed one. The repeated item sends none because the part already exists.
            Assert.Equal(new[] { "{\"type_code\":\"2\",\"resource_name\":\"n_top_3_00\",\"exist\":0,\"progress\":100}", "{\"type_code\":\"2\",\"resource_name\":\"n_top_4_00\",\"exist\":0,\"progress\":-1}" },
                run.SentState("dummy_download_progress"));
            string update = Path.Combine(run.Persistent, "update", "assetbundles");
            // The part brings its texture, its mesh and the assetbundles manifest along, and each
            // one must match the server's copy.
            foreach (var b in new[] { "parts/n_top_3_00", "texture/n_top_3", "mesh/n_top", "assetbundles" })
                Assert.Equal(Md5(Path.Combine(Server, b)), Md5(Path.Combine(update, b)));
            // A downlist line has the form name#md5#size#short name, and the size is the server
            // file's byte length.
            Assert.Contains("parts/n_top_3_00#" + md5 + "#" + new FileInfo(Path.Combine(Server, "parts", "n_top_3_00")).Length + "#n_top_3_00", File.ReadAllLines(Path.Combine(update, "downlist.cfg")));
            // The unity_download folder must be empty after the run.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(run.Persistent, "unity_download")));
            // The dump must show the avatar wearing the new part's mesh and material.
            Assert.Contains(run.Lines, l => l.Contains("mesh=n_top_3_mesh mat=n_top_3_00("));
        }

        [Fact]
        public void TheRoomUpdatesTheSeatedUsersPartsAndRebuildsTheirAvatars()
        {
            // The seated member wears n_top_3_00, which the phone lacks, so entering the room must
            // fetch it before the avatar is rebuilt.
            var run = HostRun.Start(Scene("2", "2") + "dummy_load_all_seats_info {\"seats\":[{\"index\":0,\"status\":1},{\"index\":1,\"status\":1,\"member\":{\"uid\":\"2001\",\"useid\":\"0\",\"nick\":\"One\"," +
                "\"user_dummy_info\":{\"body\":\"n_body_1\",\"hairstyle\":\"n_hairstyle_empty\",\"top\":\"n_top_3_00\",\"beard\":\"n_beard_empty\",\"suit\":\"n_suit_empty\"," + Face + "}}}]}\n" +
                "wait 10\ndump GameRoot/GameRoomRoot/Seat_1\nwait 25\nquit\n");
            string update = Path.Combine(run.Persistent, "update", "assetbundles");
            foreach (var b in new[] { "parts/n_top_3_00", "texture/n_top_3", "mesh/n_top", "assetbundles" })
                Assert.Equal(Md5(Path.Combine(Server, b)), Md5(Path.Combine(update, b)));
            Assert.Contains(File.ReadAllLines(Path.Combine(run.Persistent, "unity_downlist_files", "101", "downlist.cfg")), l => l.StartsWith("parts/n_top_3_00#"));
            Assert.Contains(run.Lines, l => l.Contains("mesh=n_top_3_mesh mat=n_top_3_00("));
            Assert.Contains(run.Log, l => l.Contains("HotfixRefreshAvatarModel data.userJson"));
            // The log line for a successful dependency download of mesh/n_top must appear exactly
            // once in the whole run.
            Assert.Single(run.Log, l => l.Contains("下载依赖文件成功:https://static.example/prod/resources/1.0.0.1/ios/101/assetbundles/mesh/n_top"));
            // The log line that opens the room's hot update is expected exactly twice.
            Assert.Equal(2, run.Log.Count(l => l.Contains("房间内热更新开始")));
            Assert.DoesNotContain(run.Sent, l => l.StartsWith("dummy_default_error "));
        }

        [Fact]
        public void HotfixListCallsParseCompareAndDownload()
        {
            var host = new Host.Driver();
            // The engine installs its own SynchronizationContext on this thread, so the current
            // one is saved and put back in the finally block.
            var saved = System.Threading.SynchronizationContext.Current;
            string dir = HostRun.Temp("download-test-");
            host.Start(dir);
            try
            {
                // Only the scene command runs here, that is, the part before the first newline,
                // without the script's wait.
                host.Run(Scene("9", "1").Split('\n')[0]);
                host.Wait(1);
                string local = Path.Combine(dir, "update", "assetbundles", "downlist.cfg");
                // The local list is removed first, so the assertion after the next call proves
                // that ParseLocalResList writes it anew.
                File.Delete(local);
                var hotfix = HotfixMgr.Instance;
                hotfix.ParseLocalResList();
                Assert.True(File.Exists(local));

                string baseUrl = ChannelMgr.Instance.GetUpdateUrl("101", "");
                var www = UnityWebRequest.Get(ChannelMgr.Instance.GetUpdateConfigUrl("101", "downlist.cfg"));
                www.SendWebRequest();
                while (!www.isDone) host.Frames(1);
                var server = hotfix.ParseResFile(www.downloadHandler.data, baseUrl);
                // Each of the five names must appear in the server list, which may hold more.
                Assert.Subset(server.Select(e => e.name).ToHashSet(), new HashSet<string> { "assetbundles", "mesh/n_top", "parts/n_top_3_00", "texture/n_top_3", "scene/main" });
                Assert.Equal(baseUrl + "/mesh/n_top", server.First(e => e.name == "mesh/n_top").url);
                Assert.Equal(server, hotfix.GetFullDownloadResList(server));

                var part = server.First(e => e.name == "parts/n_top_3_00");
                // With typeCode set to 2, the progress reports carry type_code 2.
                part.typeCode = "2";
                Download(host, hotfix.DownloadSingleFile(part));
                // This name is not on the server, so its report must be progress -1.
                Download(host, hotfix.DownloadSingleFile(new HotfixMgr.DLCInfo(baseUrl + "/parts/none", "", "", 0, "2")));
                Assert.Equal("{\"type_code\":\"2\",\"resource_name\":\"n_top_3_00\",\"progress\":100}", host.Sent.Last(l => l.Contains("n_top_3_00")).Substring("dummy_download_progress ".Length));
                Assert.Equal("dummy_download_progress {\"type_code\":\"2\",\"resource_name\":\"none\",\"progress\":-1}", host.Sent.Last());
            }
            finally
            {
                // The game runs in this process here: quit it and leave a fresh engine for the next test.
                host.Run("quit");
                // The cleanup undoes the process-wide state the game left behind: the resource
                // host, the host mapping, the engine's objects and coroutines, and the loaded
                // bundles.
                Host.Driver.Resources.Dispose();
                UnityWebRequest.HostMap.Remove("static.example");
                UnityEngine.EngineLoop.Reset();
                UnityEngine.AssetBundle.ResetLoaded();
                System.Threading.SynchronizationContext.SetSynchronizationContext(saved);
            }
        }

        /// <summary>Runs the download on the game's coroutines until its last report (100 or -1) has come.</summary>
        private static void Download(Host.Driver host, System.Collections.IEnumerator routine)
        {
            int before = host.Sent.Count;
            Framework.CoroutineHelper.instance.DoFunc("DownloadSingleFile", routine);
            // Only lines sent after the start are looked at. The loop stops at the first report
            // ending in 100} or -1}, or after 5000 frames with no such report.
            for (int i = 0; i < 5000 && !host.Sent.Skip(before).Any(l => l.EndsWith("100}") || l.EndsWith("-1}")); i++) host.Frames(1);
        }

        // ---- rules ----

        [Fact]
        public void Md5IsBase64AndOnlyItDecidesADownload()
        {
            Assert.Equal("kAFQmDzST7DWlj99KOF/cg==", FileUtils.Instance.GetFileMD5(Encoding.ASCII.GetBytes("abc")));
            // Entry a differs only in size, b differs in md5, and c exists only on the server.
            var local = new Dictionary<string, HotfixMgr.DLCInfo> { ["a"] = new HotfixMgr.DLCInfo("", "a", "9f", 1), ["b"] = new HotfixMgr.DLCInfo("", "b", "9f", 1) };
            var server = new Dictionary<string, HotfixMgr.DLCInfo> { ["a"] = new HotfixMgr.DLCInfo("", "a", "9f", 2), ["b"] = new HotfixMgr.DLCInfo("", "b", "a1", 1), ["c"] = new HotfixMgr.DLCInfo("", "c", "9f", 1) };
            // The size change does not trigger a download, so only b and c come back, in the
            // server's order.
            Assert.Equal(new[] { "b", "c" }, new DownloadMgr().GetFullDownloadResList(server, local).Keys);
        }

        [Fact]
        public void DownlistLinesAreNameMd5SizeAndAShortLineThrows()
        {
            var e = new HotfixMgr().ParseResFile(Encoding.UTF8.GetBytes("ui/a.ab#9f#2048\n"), "https://h/v").Single();
            // The URL is the base joined to the name with a slash, and the third field is read as
            // a number.
            Assert.Equal(("https://h/v/ui/a.ab", "ui/a.ab", "9f", 2048), (e.url, e.name, e.md5, e.size));
            Assert.Equal("ui/a.ab", new DownloadMgr().ParseResFile(Encoding.UTF8.GetBytes("ui/a.ab#9f#2048#a.ab\n"), "v").Single().Key);
            // A line with two fields fails when the size is indexed, and a size that is not a
            // number fails to parse.
            Assert.Throws<IndexOutOfRangeException>(() => new HotfixMgr().ParseResFile(Encoding.UTF8.GetBytes("ui/a.ab#9f\n"), "v"));
            Assert.Throws<FormatException>(() => new HotfixMgr().ParseResFile(Encoding.UTF8.GetBytes("ui/a.ab#9f#big\n"), "v"));
        }

        [Fact]
        public void TheVersionIsTheEighthSegmentOfAPartUrl()
        {
            Assert.Equal("101", ChannelMgr.Instance.GetServerAssetsVersion("https://static.example/prod/resources/1.0.0.1/ios/101/assetbundles/parts/n_top_3_00"));
            // A URL with too few segments gives the fallback 100.
            Assert.Equal("100", ChannelMgr.Instance.GetServerAssetsVersion("https://static.example/parts/n_top_3_00"));
        }
    }
}
