/*
 * Keeps per-user string settings in memory and in a colon-separated text file in the writable
 * folder. The file is read once, when an instance is constructed. AddValue and GetValue prefix
 * every key with UserKey, so the file holds the prefixed keys and one file serves several users.
 * Changes reach disk only through Save, which OnDestroy also calls.
 */
using System;

using System.Collections.Generic;

using System.Text;

using System.IO;

using UnityEngine;

using Avatar;



    public class ConfigManager : Singleton<ConfigManager>

    {



        public ConfigManager()

        {

            Init();

        }



        //方便调用

        public static ConfigManager GetInstances()

        {

            return Singleton<ConfigManager>.Instance;

        }



        private string ConfigPath

        {

            get

            {

                //PC端应用数据和资源数据是分开存储的，这里是本地存储用的，还是放到跟下载文件放一起好

                return Singleton<FileUtils>.Instance.GetWritePath("commom_config.cfg");

            }

        }



        private string user_key = "";

        public string UserKey { get => user_key; set => user_key = value; }



        //保存所有的配置

        private Dictionary<string, string> configMap = new Dictionary<string, string>();



        //初始化，读取所有信息

        public void Init()

        {

            Singleton<DebugMgr>.Instance.Log("ConfigPath11:" + ConfigPath, "AVATAR");

            // Creates an empty file on first run so the read below does not fail on a missing
            // path.
            using (FileStream fileStream = File.Open(ConfigPath, FileMode.OpenOrCreate))

            {

            }

            string txt = File.ReadAllText(ConfigPath, Encoding.UTF8);

            string[] ss = txt.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var item in ss)

            {

                string[] kv = item.Split(new char[] { ':' }, 2);

                // The key ends at the first colon, so a value may hold colons; a line without a
                // colon is dropped, and Add throws if the file repeats a key.
                if (kv.Length == 2)

                {

                    configMap.Add(kv[0], kv[1]);

                }

            }

        }



        public string this[string key]

        {

            get { return this.GetValue(key); }

            set { this.AddValue(key, value); }

        }



        public void AddValue(string key, string value)

        {

            // With UserKey "u1", key "vol" is stored as "u1vol"; changing UserKey later hides
            // values stored under the old prefix.
            key = UserKey + key;

            configMap[key] = value;

        }



        public string GetValue(string key)

        {

            key = UserKey + key;

            if (!configMap.ContainsKey(key)) return null;

            return configMap[key];

        }



        public void Save()

        {

            // Only Save takes this lock; AddValue writes to the dictionary without it.
            lock (this)

            {

                StringBuilder sb = new StringBuilder();

                foreach (var item in configMap)

                {

                    sb.Append(item.Key).Append(":").Append(item.Value).Append("\n");

                }

                // UTF-8, as the file is read back.
                byte[] array = Encoding.UTF8.GetBytes(sb.ToString());

                File.WriteAllBytes(ConfigPath, array);

            }

        }



        public void OnDestroy()

        {

            Save();

        }



        public delegate void Callbackdelegate(string name);

    }
