/*
 * Fills ConfigMgr's collections from StreamingAssets/avatar_config.json the first time ConfigMgr is
 * used. Nothing starts it by name, so the static constructor does the loading. If the file is
 * missing or broken the error is reported and the collections stay null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

namespace Avatar
{
    public static partial class ConfigMgr
    {
        /// <summary>
        /// The constructor reads the sections in a fixed order and assigns each field as soon as
        /// its section is built. A failure therefore stops at that section: fields read before it
        /// keep their values, and later ones stay null.
        /// </summary>
        private const string CONFIG_FILE = "avatar_config.json";

        static ConfigMgr()
        {
            string path = Path.Combine(Application.streamingAssetsPath, CONFIG_FILE);
            try
            {
                JsonData config = JsonMapper.ToObject(File.ReadAllText(path));

                // 九个座位的位置 "x_y_z", 以座位序号为键
                _seatCfgDic = new Dictionary<int, string>();
                foreach (var item in ReadStringDic(config["seat_positions"]))
                {
                    // Keys must parse as integers. "01" and "1" both give seat 1, so Add throws on
                    // the second one and the load ends.
                    _seatCfgDic.Add(int.Parse(item.Key), item.Value);
                }

                // 闭眼的表情
                _leftEyeClosedExpression = ReadStringList(config["left_eye_closed_expressions"]);
                _rightEyeClosedExpression = ReadStringList(config["right_eye_closed_expressions"]);

                // 动作/姿势 => 表情, 表情 => 眨眼最大值
                _anim2Expression = ReadStringDic(config["anim_expressions"]);
                _expression2BlinkValue = new Dictionary<string, float>();
                JsonData blinkValues = config["expression_blink_values"];
                foreach (string key in blinkValues.Keys)
                {
                    JsonData value = blinkValues[key];
                    // A value with a fraction, such as 0.8, reads as double. A whole number, such
                    // as 1, reads as int and is widened to float.
                    _expression2BlinkValue.Add(key, value.IsDouble ? (float)(double)value : (int)value);
                }

                // 座椅模型 => 可用姿势, 坐姿 => 默认座椅
                _prop2PoseDic = new Dictionary<string, List<string>>();
                JsonData propPoses = config["prop_poses"];
                foreach (string key in propPoses.Keys)
                {
                    _prop2PoseDic.Add(key, ReadStringList(propPoses[key]));
                }
                _pose2SeatDic = ReadStringDic(config["pose_seats"]);

                // 麦克风
                _handledMicrophoneList = ReadStringList(config["handled_microphones"]);
                _standingMicrophoneList = ReadStringList(config["standing_microphones"]);

                // 唱歌口型数据, 每行以 '|' 分隔
                _ktvPcmData = ReadStringList(config["ktv_pcm_data"]);
            }
            catch (Exception ex)
            {
                // Any parse, cast or duplicate-key exception from the steps above lands here, and
                // the fields keep whatever was assigned before it.
                Singleton<DebugMgr>.Instance.LogReportError("ConfigMgr load " + path + " fail:" + ex.Message);
            }
        }

        private static List<string> ReadStringList(JsonData array)
        {
            List<string> list = new List<string>();
            for (int i = 0; i < array.Count; i++)
            {
                // Each element must be a JSON string; the explicit cast throws on any other type
                // and ends the load.
                list.Add((string)array[i]);
            }
            return list;
        }

        private static Dictionary<string, string> ReadStringDic(JsonData obj)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (string key in obj.Keys)
            {
                // The object's values must be strings too, and a duplicate key makes Add throw.
                dic.Add(key, (string)obj[key]);
            }
            return dic;
        }
    }
}
