/*
 * Generic lazy singleton: Instance creates one T on first access using double-checked locking, and
 * GetInstance returns that same object.
 */
namespace Avatar
{
/// <summary>
/// 单例工具类
/// </summary>
/// <typeparam name="T"></typeparam>
public abstract class Singleton<T> where T : new()
{
    private static T _instance;
    private static object _lock = new object();

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    // Checked again inside the lock so threads racing past the outer check create
                    // only one instance.
                    if (_instance == null) _instance = new T();
                }
            }

            return _instance;
        }
    }
    public static T GetInstance()
    {
        return Instance;
    }

    protected Singleton()
    {
    }
}
}
