// Stand-in for SIMPL# reflection (Crestron.SimplSharp.Reflection), handed to .NET reflection.
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Crestron.SimplSharp.Reflection
{
    public class CType
    {
        readonly Type _type;
        CType(Type type) { _type = type; }

        public static explicit operator CType(Type type) { return new CType(type); }

        public System.Reflection.ConstructorInfo GetConstructor(CType[] types)
        {
            return _type.GetConstructor(types.Select(x => x._type).ToArray());
        }
    }

    public class Assembly
    {
        readonly System.Reflection.Assembly _assembly;
        Assembly(System.Reflection.Assembly assembly) { _assembly = assembly; }

        /// <summary>The assembly of the code that calls this.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Assembly GetExecutingAssembly() { return new Assembly(System.Reflection.Assembly.GetCallingAssembly()); }

        public CrestronIO.Stream GetManifestResourceStream(string name)
        {
            var s = _assembly.GetManifestResourceStream(name);
            return s == null ? null : new CrestronIO.Stream(s);
        }
    }
}
