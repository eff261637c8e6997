// The start up to the scene handshake, and Quit, driven through main.Main and the host SDK stand-in.
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    public class StartTests : TempFiles
    {
        private const string Scene = "dummy_scene {\"is_net_debug\":\"0\",\"version_x_code\":\"10700\",\"scene\":\"2\",\"user_id\":\"1001\"}";

        [Fact]
        public void StartReportsLoadingAsksForTheSceneAndSwallowsASecondReply()
        {
            var run = HostRun.Start(Scene + "\nwait 0.5\n" + Scene + "\nwait 0.5\n");
            var sent = run.Sent;
            // Index 0 must be the loading report, sent before the scene request checked at index
            // 1.
            Assert.Equal("mg_common_game_load_percent {\"step\":0,\"percent\":0,\"desc\":\" Completed\",\"code\":0}", sent[0]);
            Assert.StartsWith("dummy_scene ", sent[1]);
            Assert.StartsWith("native_view_size ", sent[2]);
            // Exactly one view-size message proves the duplicate scene reply is ignored rather
            // than repeating the handshake.
            Assert.Single(sent, l => l.StartsWith("native_view_size "));
        }

        [Fact]
        public void WithoutSdkInfoNothingIsSent()
        {
            string json = HostRun.Temp("avatar-test-", ".json");
            File.WriteAllText(json, "{\"game_cfg\":{}}");
            // The config holds an empty game_cfg, and even with a scene reply queued, nothing at
            // all may be sent.
            var run = HostRun.Start(Scene + "\nwait 0.5\n", sdkJson: json);
            Assert.Empty(run.Sent);
        }

        [Fact]
        public void QuitDisposesAndTellsTheHost()
        {
            var run = HostRun.Start("wait 0.2\nquit\n");
            // Last() requires the destroy notice to be the final message, with nothing sent after
            // it.
            Assert.Equal("m2as-game-destroy-completed ", run.Sent.Last());
        }
    }
}
