// The example host: starts the game the way the host app does, then reads a script of host states from standard input.
using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        /// <summary>Usage: Host [persistent folder] [params json]; then one command a line on standard input.
        /// Host --sdk-example [persistent folder] runs the SDK example instead.</summary>
        public static int Main(string[] args)
        {
            string persistent = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "avatar-persistent");
            var driver = new Driver { Output = Console.WriteLine };
            // The host SDK's answers (getSDKInfo, getGameCfg, getGameViewInfo) come from this file.
            string sdkJson = Environment.GetEnvironmentVariable("HOST_SDK_JSON");
            if (!string.IsNullOrEmpty(sdkJson)) Melderix.MelderixMGSDK.MelderixMGSDK.JsonPath = sdkJson;
            // A slow device: the engine time each frame takes, in seconds.
            string frame = Environment.GetEnvironmentVariable("HOST_FRAME_SECONDS");
            if (!string.IsNullOrEmpty(frame)) UnityEngine.EngineLoop.FrameTime = float.Parse(frame, System.Globalization.CultureInfo.InvariantCulture);
            UnityEngine.Debug.Sink = (type, text) => Console.Error.WriteLine("[" + type + "] " + text);
            if (args.Length > 0 && args[0] == "--sdk-example") return SdkExample.Run(args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "sdk-example"));
            driver.Start(persistent, args.Length > 1 ? args[1] : "{}");
            string line;
            while ((line = Console.ReadLine()) != null)
                if (!driver.Run(line)) break;
            return 0;
        }
    }
}
