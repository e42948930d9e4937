using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;

namespace TorroTia.Tests
{
    /// <summary>
    /// WPF does not run on Linux. The view models name WPF's message box in error paths that the
    /// tests do not take, but the JIT still resolves it: this gives the tests an assembly of that
    /// name with the one member named, which throws if it is ever called.
    /// </summary>
    internal static class WpfNames
    {
        [ModuleInitializer]
        internal static void Register()
            => AssemblyLoadContext.Default.Resolving += (context, name) => name.Name == "PresentationFramework" ? Build(context, name) : null;

        private static Assembly Build(AssemblyLoadContext context, AssemblyName name)
        {
            var assembly = new PersistedAssemblyBuilder(new AssemblyName(name.Name) { Version = name.Version }, typeof(object).Assembly);
            var module = assembly.DefineDynamicModule(name.Name);
            var result = module.DefineEnum("System.Windows.MessageBoxResult", TypeAttributes.Public, typeof(int)).CreateType();
            var box = module.DefineType("System.Windows.MessageBox", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            var show = box.DefineMethod("Show", MethodAttributes.Public | MethodAttributes.Static, result, new[] { typeof(string) });
            var il = show.GetILGenerator();
            il.ThrowException(typeof(PlatformNotSupportedException));
            box.CreateType();
            var image = new MemoryStream();
            assembly.Save(image);
            image.Position = 0;
            return context.LoadFromStream(image);
        }
    }
}
