// Stand-in for the Mirror networking plug-in (Mirror): the SyncVar<T> value holder the game creates.
namespace Mirror
{
    public class SyncVar<T>
    {
        public T Value { get; set; }
        public SyncVar(T value) { Value = value; }
    }
}
