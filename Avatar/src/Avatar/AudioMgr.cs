namespace Avatar
{
    /// <summary>
    /// Audio manager. GameMgr disposes it with the other managers; it holds nothing of its own, so
    /// Dispose only logs.
    /// </summary>
    public class AudioMgr : Singleton<AudioMgr>
    {
        public void Dispose()
        {
            Singleton<DebugMgr>.Instance.Log("AudioMgr Dispose", "AVATAR");
        }
    }
}
