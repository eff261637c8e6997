/*
 * Runs one HTTP POST or GET built by MelderixSocket.HttpPost or HttpGet, polls isDone every 100
 * ms, hands the finished UnityWebRequest to the callback, then disposes it. Both methods are async
 * void, so the callback is the only way to see the result, and it must read the response before it
 * returns.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace MELDERIX
{
    public class Http
    {
        const int DEFAULT_TIMEOUT = 5;
        public static async void Post(string url, string body, Action<UnityWebRequest> callBack, int timeOut = DEFAULT_TIMEOUT)
        {
            var www = MelderixSocket.HttpPost(url, body, timeOut);
            www.SendWebRequest();
            while (!www.isDone)
            {
                await Task.Delay(100);
            }
            try
            {
                if (callBack != null)
                {
                    callBack(www);
                }
            }
            finally
            {
                // Runs in finally so the request is disposed even when the callback throws.
                www.Dispose();
            }
        }

        public static async void Get(string url, DownloadHandler downloadHandler, Action<UnityWebRequest> callBack, int timeOut = DEFAULT_TIMEOUT)
        {
            var www = MelderixSocket.HttpGet(url, timeOut);
            // A null handler keeps whatever handler HttpGet attached.
            if (downloadHandler != null)
            {
                www.downloadHandler = downloadHandler;
            }
            www.SendWebRequest();
            while (!www.isDone)
            {
                await Task.Delay(100);
            }
            try
            {
                if (callBack != null)
                {
                    callBack(www);
                }
            }
            finally
            {
                www.Dispose();
            }
        }
    }
}
