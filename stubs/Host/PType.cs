// Stand-in for the interpreter build's ProtoBuf.PType: the registry from a message name to its contract type.
using System;
using System.Collections.Generic;

namespace ProtoBuf
{
    public static class PType
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        public static void RegisterType(string name, Type type) { types[name] = type; }

        /// <summary>Null when the name is not registered.</summary>
        public static Type FindType(string name)
        {
            Type type;
            types.TryGetValue(name, out type);
            return type;
        }

        public static void Clear() { types.Clear(); }
    }
}
