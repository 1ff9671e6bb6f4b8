// Stands in for AutoCAD's Autodesk.AutoCAD.Runtime: the plug-in entry interface, command registration and the API's exception.
using System.Reflection;

namespace Autodesk.AutoCAD.Runtime
{
    public partial interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public enum CommandFlags { Modal = 0 }

    [AttributeUsage(AttributeTargets.Method)]
    public partial class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags)
        {
            GlobalName = globalName;
        }
        public string GlobalName { get; }

        /// <summary>The static [CommandMethod] of the loaded assemblies with this global name, as AutoCAD registers them on load.</summary>
        internal static MethodInfo Find(string globalName) => AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic).SelectMany(Types).SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
            .FirstOrDefault(m => string.Equals(m.GetCustomAttribute<CommandMethodAttribute>()?.GlobalName, globalName, StringComparison.OrdinalIgnoreCase));

        static IEnumerable<Type> Types(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }

    public partial class DisposableWrapper : IDisposable
    {
        public bool IsDisposed { get; private set; }
        public void Dispose() => IsDisposed = true;
    }

    /// <summary>The API's own error, e.g. a name a symbol table lacks (eKeyNotFound).</summary>
    public partial class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }
}
