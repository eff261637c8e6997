/*
 * Coordinates resource updates for the dummy scene. Init registers for the dummy_scene event and
 * asks the host for scene data; the reply fills GameMgr and starts ChannelMgr and DownloadMgr.
 * downlist.cfg records the name, md5 and size of each resource. ParseLocalResList loads that file,
 * GetFullDownloadResList checks a server list from ParseResFile against it, and UpdateLocalResList
 * writes merged entries back. DownloadSingleFile reports progress to the host through MelderixMgr.
 */
using System;

using System.Collections;

using System.Collections.Generic;

using UnityEngine.Networking;

using LitJson;

using System.Linq;

using UnityEngine;

using System.IO;

using System.Text;

using Avatar;



    public class HotfixMgr : Singleton<HotfixMgr>

    {

        private string _serverUrl;

        public string ServerUrl
        {

            get => _serverUrl;

            set => _serverUrl = value;

        }



        private const string RES_COMPARE_FILE_NAME = "downlist.cfg";



        void UpdateLocalResList()

        {

            // Entries in downloadedList replace local ones of the same name, then the whole file
            // is rewritten from the dictionary; url and typeCode are not saved.
            foreach (DLCInfo info in downloadedList)

            {

                this.localDownlistDic[info.name] = info;

            }

            StringBuilder sb = new StringBuilder("");

            foreach (DLCInfo info in this.localDownlistDic.Values)

            {

                string str = string.Format("{0}#{1}#{2}\n", info.name, info.md5, info.size);

                sb.Append(str);

            }

            File.WriteAllText(FileUtils.Instance.GetFileUpdateAssetsPath(RES_COMPARE_FILE_NAME), sb.ToString(), Encoding.UTF8);

        }



        public List<DLCInfo> ParseResFile(byte[] bytes, string targetPath)

        {

            List<DLCInfo> dlclist = new List<DLCInfo>();

            using (MemoryStream ms = new MemoryStream(bytes))

            {

                using (StreamReader sr = new StreamReader(ms))

                {

                    string line;

                    while ((line = sr.ReadLine()) != null)

                    {

                        var values = line.Split('#');

                        // Each line must be name#md5#size: "ui.ab#9f#2048" gives name "ui.ab", md5
                        // "9f", size 2048, and url targetPath combined with "ui.ab". A short or
                        // empty line throws IndexOutOfRangeException, and a non-numeric size
                        // throws FormatException.
                        dlclist.Add(new DLCInfo(Path.Combine(targetPath, values[0]), values[0], values[1], int.Parse(values[2])));

                    }

                }

            }

            return dlclist;

        }



        public void ParseLocalResList()

        {

            // OpenOrCreate makes the first run yield an empty dictionary, so every server entry
            // then counts as new; run this before GetFullDownloadResList.
            using (FileStream fs = File.Open(FileUtils.Instance.GetFileUpdateAssetsPath(RES_COMPARE_FILE_NAME), FileMode.OpenOrCreate))

            {

                using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))

                {

                    string line;

                    while ((line = sr.ReadLine()) != null)

                    {

                        var values = line.Split('#');

                        DLCInfo info = new DLCInfo("", values[0], values[1], int.Parse(values[2]));

                        this.localDownlistDic[info.name] = info;

                    }

                }

            }

        }



        public List<DLCInfo> GetFullDownloadResList(List<DLCInfo> serverResList)

        {

            List<DLCInfo> downloadList = new List<DLCInfo>();

            foreach (DLCInfo item in serverResList)

            {

                // Only md5 decides: a known name with the same md5 is skipped even if its size
                // differs, while local md5 "9f" against server "a1" puts the server entry in the
                // list.
                if (this.localDownlistDic.ContainsKey(item.name))

                {

                    if (this.localDownlistDic[item.name].md5 != item.md5)

                        downloadList.Add(item);

                }

                else

                {

                    downloadList.Add(item);

                }

            }

            return downloadList;

        }



        public IEnumerator DownloadSingleFile(DLCInfo info, bool install = false)

        {

            // "a/b/ui.ab" becomes "ui.ab"; a name with no slash gives LastIndexOf -1, so
            // Substring(0) keeps it whole.
            string fileName = info.name.Substring(info.name.LastIndexOf("/") + 1);

            JsonData data = new JsonData();

            data["type_code"] = info.typeCode;

            data["resource_name"] = fileName;



            using (UnityWebRequest www = UnityWebRequest.Get(info.url))

            {

                www.SendWebRequest();

                // Progress is polled every 0.1 seconds and truncated to a whole percent, so 0.457
                // is sent as 45; the same JsonData object is updated and resent each time.
                while (www.result == UnityWebRequest.Result.InProgress)

                {

                    data["progress"] = (int)(www.downloadProgress * 100);

                    MelderixMgr.Instance.SendNativeMessage("dummy_download_progress", data);

                    yield return new WaitForSeconds(0.1f);

                }

                if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)

                {

                    DebugMgr.Instance.Log("Downloaded File Failed: " + info.name + ", " + www.error, "AVATAR");

                    // -1 tells the host this download failed; the success branch sends 100 even if
                    // the last poll sent less.
                    data["progress"] = -1;

                    MelderixMgr.Instance.SendNativeMessage("dummy_download_progress", data);

                }

                else if (www.result == UnityWebRequest.Result.Success)

                {

                    data["progress"] = 100;

                    MelderixMgr.Instance.SendNativeMessage("dummy_download_progress", data);



                }

            }

        }



        private List<DLCInfo> downloadedList = new List<DLCInfo>();

        /// <summary>
        /// Local records keyed by resource name, one entry per name.
        /// </summary>
        private Dictionary<string, DLCInfo> localDownlistDic = new Dictionary<string, DLCInfo>();



        public void Init()

        {

            // Removing first keeps repeated Init calls from stacking handlers, provided
            // RemoveListener drops a registered one. The listener is in place before the request,
            // so a reply under the same event name is handled.
            RemoveEventListener();

            AddEventListener();

            MelderixMgr.Instance.SendNativeMessage("dummy_scene", null);

        }



        private void AddEventListener()

        {

            EventMgr.Instance.AddListener("dummy_scene", InitDummyScene);

        }



        private void RemoveEventListener()

        {

            EventMgr.Instance.RemoveListener("dummy_scene", InitDummyScene);

        }



        void InitDummyScene(string eventName, object udata)

        {

            // udata must be a JsonData object carrying is_net_debug, version_x_code and scene;
            // user_id is optional and leaves SelfID unchanged when absent.
            JsonData jdata = (JsonData)udata;

            GameMgr.Instance.IsNetDebug = jdata["is_net_debug"].ToString();

            GameMgr.Instance.AppVersion = jdata["version_x_code"].ToString();

            GameMgr.Instance.SceneType = jdata["scene"].ToString();

            if (jdata.Keys.Contains("user_id"))

            {

                GameMgr.Instance.SelfID = jdata["user_id"].ToString();

            }



            ChannelMgr.Instance.SetInitData();

            DownloadMgr.Instance.Init();

        }



        public void Dispose()

        {

            RemoveEventListener();

        }



        public struct DLCInfo

        {

            public string url;

            public string name;

            public string md5;

            public int size;

            //资源需要下载到的类型code

            public string typeCode;

            /// <param name="name">关联到本地资源的路径名</param>

            /// <param name="md5">资源的md5</param>

            /// <param name="size">资源的大小</param>

            /// <param name="typeCode">资源的类型</param>

            public DLCInfo(string url, string name = "", string md5 = "", int size = 0, string typeCode = "")

            {

                this.url = url;

                this.name = name;

                this.md5 = md5;

                this.size = size;

                this.typeCode = typeCode;

                // An empty name falls back to the file name of url, so "res/ui.ab" gives "ui.ab".
                if (this.name.Equals(""))

                    this.name = Path.GetFileName(url);

            }



            public override bool Equals(object obj)

            {

                if (obj == null)

                    return false;

                // Equality is by name only; comparing with an object of another type throws
                // InvalidCastException.
                DLCInfo info = (DLCInfo)obj;

                return name.Equals(info.name);

            }



            public override int GetHashCode()

            {

                return base.GetHashCode();

            }



            /// <summary>
            /// Being a struct member, this clears only the copy it is called on.
            /// </summary>
            public void Dispose()

            {

                url = "";

                name = "";

                md5 = "";

                size = 0;

                typeCode = "";

            }

        }

    }
