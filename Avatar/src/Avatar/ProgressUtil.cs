using UnityEngine;

namespace Avatar
{
/// <summary>
/// 初始化进度条工具类
/// </summary>
public static class ProgressUtil
{
        /// <summary>
        /// Progress steps range from 85 to 100; several steps share 90, so the bar does not move
        /// between them.
        /// </summary>
        public static int MelderixInitSuccess = 85; //sud初始化成功
        public static int SceneLoadStart = 86; //开始初始化全局场景
        public static int UIMgrInitSuccess = 87; //UIMgr初始化成功
        public static int InitDummyScene = 88; //开始初始化场景
        public static int DummyGetPreloadInfo = 90; //请求数据(测试)
        public static int CreateDefaultAvatar = 90; //创建形象
        public static int EnterGameRoom = 89; //进房
        public static int AskRoomInfo = 90; //请求数据
        public static int CreateRolePos = 90; //创建场景

        /// <summary>
        /// 根据进度 生成 进度条的值
        /// </summary>
        /// <param name="targetProgressValue"></param>
        /// <returns></returns>
        public static float GetProgressValue(int targetProgressValue)
        {
                var curProgress = targetProgressValue - 85;
                var value = curProgress * 100f / 15f;

                return Mathf.Ceil(value) / 100f;
        }
}
}
