// Stand-in for the script interpreter's host API (ILRuntime AppDomain and DelegateManager): registrations are only recorded.
using System;
using System.Collections.Generic;

namespace ILRuntime.Runtime.Enviorment
{
    public class AppDomain
    {
        public DelegateManager DelegateManager { get; } = new DelegateManager();
    }

    public class DelegateManager
    {
        /// <summary>The delegate types registered so far.</summary>
        public readonly List<Type> Registered = new List<Type>();

        public void RegisterFunctionDelegate<T1, TResult>() { Registered.Add(typeof(Func<T1, TResult>)); }
    }
}

namespace ILRuntime.CLR.Method
{
    /// <summary>A method handle of the interpreter; the script only imports this namespace.</summary>
    public interface IMethod { }
}
