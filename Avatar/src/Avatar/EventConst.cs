namespace Avatar
{
    /// <summary>
    /// Event names used with EventMgr. A name that comes from the host must match the state that
    /// ChannelMgr forwards, or the listener never hears it.
    /// </summary>
    public static class EventConst
    {
        // 加载场景, 原生消息 "loadsceneasyn" 经 ChannelMgr 转发
        public const string loadSceneAsyn = "loadsceneasyn";
        // Main 场景加载完成
        public const string mainSceneLoadCompleted = "MainSceneLoadCompleted";
        // 获取游戏视图信息的回调
        public const string mgGameViewInfoCallback = "mg_gameviewinfo_callback";
        // 从后台回到游戏
        public const string onResumeGame = "OnResumeGame";
    }
}
