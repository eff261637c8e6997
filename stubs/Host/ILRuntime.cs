// Stand-in for the script interpreter's host API (ILRuntime AppDomain and DelegateManager): registrations are accepted and change nothing.

namespace ILRuntime.Runtime.Enviorment
{
    public class AppDomain
    {
        public DelegateManager DelegateManager { get; } = new DelegateManager();
    }

    public class DelegateManager
    {
        public void RegisterFunctionDelegate<T1, TResult>() { }
    }
}

namespace ILRuntime.CLR.Method
{
    /// <summary>A method handle of the interpreter; the script only imports this namespace.</summary>
    public interface IMethod { }
}
