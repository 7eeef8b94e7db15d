using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;

namespace QuateFen.Tests
{
    /// <summary>
    /// Mono has no WPF. EF lists every type of the program's assembly when it builds the model,
    /// and under Mono that fails on the windows and converters whose base types live in WPF.
    /// When such an assembly is asked for, this hands Mono an empty one holding just the names
    /// the program refers to (classes, or interfaces where the program implements them), so the
    /// types can be listed. Nothing of WPF runs through it; on Windows it is never used.
    /// </summary>
    internal static class WpfFacade
    {
        private static readonly Dictionary<string, Assembly> Built = new Dictionary<string, Assembly>();
        public static bool InUse { get; private set; }

        /// <summary>
        /// Mono remembers a failed load, so the hand-in is set up before any test touches WPF.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void AtLoad() => Install();

        public static void Install()
        {
            if (InUse || Type.GetType("Mono.Runtime") == null) return;
            InUse = true;
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) => Resolve(new AssemblyName(e.Name).Name);
        }

        private static Assembly Resolve(string name)
        {
            lock (Built)
            {
                if (Built.TryGetValue(name, out Assembly done)) return done;
                string program = typeof(QuateFen.Model.MatrixEntities).Assembly.Location;
                using (var pe = new PEReader(File.OpenRead(program)))
                {
                    MetadataReader md = pe.GetMetadataReader();
                    if (!md.AssemblyReferences.Any(h => md.GetString(md.GetAssemblyReference(h).Name) == name)) return null;

                    var interfaces = new HashSet<EntityHandle>(md.TypeDefinitions
                        .SelectMany(h => md.GetTypeDefinition(h).GetInterfaceImplementations())
                        .Select(h => md.GetInterfaceImplementation(h).Interface));

                    AssemblyBuilder asm = AppDomain.CurrentDomain.DefineDynamicAssembly(
                        new AssemblyName(name) { Version = new Version(4, 0, 0, 0) }, AssemblyBuilderAccess.Run);
                    ModuleBuilder module = asm.DefineDynamicModule(name);
                    Built[name] = asm;
                    foreach (TypeReferenceHandle h in md.TypeReferences)
                    {
                        TypeReference tr = md.GetTypeReference(h);
                        if (tr.ResolutionScope.Kind != HandleKind.AssemblyReference) continue;
                        if (md.GetString(md.GetAssemblyReference((AssemblyReferenceHandle)tr.ResolutionScope).Name) != name) continue;
                        string full = md.GetString(tr.Namespace) + "." + md.GetString(tr.Name);
                        if (module.GetType(full) != null) continue;
                        TypeAttributes attrs = interfaces.Contains(h)
                            ? TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract
                            : TypeAttributes.Public;
                        TypeBuilder tb = module.DefineType(full, attrs);
                        int tick = full.IndexOf('`');
                        if (tick > 0) tb.DefineGenericParameters(Enumerable.Range(0, int.Parse(full.Substring(tick + 1))).Select(i => "T" + i).ToArray());
                        tb.CreateType();
                    }
                    return asm;
                }
            }
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>Declared here: .NET Framework 4.8 lacks it, and the compiler needs only the name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
