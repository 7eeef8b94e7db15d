/*
 * On Mono only, a module initializer hooks AssemblyResolve as soon as the test assembly loads, and
 * every later failed load is answered from a per-name cache or by building a new in-memory
 * assembly. Resolve reads the program's metadata as raw tables without loading the program's
 * types. From those tables it defines a stub type for each type reference scoped to the requested
 * assembly. It then adds constructors whose parameter types Signatures can decode, and finishes
 * every stub before handing the assembly back.
 */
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
    /// the program refers to (classes, or interfaces where the program implements them) and the
    /// constructors it calls, so the types and their attributes can be read. Nothing of WPF runs
    /// through it; on Windows it is never used.
    /// </summary>
    internal static class WpfFacade
    {
        /// <summary>
        /// Keyed by simple assembly name. The entry is stored before its types are finished, so a
        /// nested request for the same name on the same thread (the lock is reentrant) gets the
        /// partly built assembly instead of defining a second one.
        /// </summary>
        private static readonly Dictionary<string, Assembly> Built = new Dictionary<string, Assembly>();
        public static bool InUse { get; private set; }

        /// <summary>
        /// Mono remembers a failed load, so the hand-in is set up before any test touches WPF.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void AtLoad() => Install();

        public static void Install()
        {
            // Type.GetType("Mono.Runtime") is non-null only under Mono. The InUse check keeps a
            // second call from adding a second handler.
            if (InUse || Type.GetType("Mono.Runtime") == null) return;
            InUse = true;
            // The handler passes only the simple name, dropping version, culture and key token. A
            // null return lets the runtime report its usual load failure.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) => Resolve(new AssemblyName(e.Name).Name);
        }

        private static Assembly Resolve(string name)
        {
            lock (Built)
            {
                if (Built.TryGetValue(name, out Assembly done)) return done;
                // The file is read through PEReader, so reading it resolves none of the program's
                // references and cannot itself set off the failing loads.
                string program = typeof(QuateFen.Model.MatrixEntities).Assembly.Location;
                using (var pe = new PEReader(File.OpenRead(program)))
                {
                    MetadataReader md = pe.GetMetadataReader();
                    // Only assemblies the program references directly get a facade; any other name
                    // returns null.
                    if (!md.AssemblyReferences.Any(h => md.GetString(md.GetAssemblyReference(h).Name) == name)) return null;

                    // Collects every interface implemented by any type of the program. The test
                    // further down matches these handles against type-reference handles, so only
                    // interfaces referenced from other assemblies become stub interfaces.
                    var interfaces = new HashSet<EntityHandle>(md.TypeDefinitions
                        .SelectMany(h => md.GetTypeDefinition(h).GetInterfaceImplementations())
                        .Select(h => md.GetInterfaceImplementation(h).Interface));

                    AssemblyBuilder asm = AppDomain.CurrentDomain.DefineDynamicAssembly(
                        new AssemblyName(name) { Version = new Version(4, 0, 0, 0) }, AssemblyBuilderAccess.Run);
                    ModuleBuilder module = asm.DefineDynamicModule(name);
                    Built[name] = asm;
                    var types = new Dictionary<TypeReferenceHandle, TypeBuilder>();
                    foreach (TypeReferenceHandle h in md.TypeReferences)
                    {
                        TypeReference tr = md.GetTypeReference(h);
                        // References scoped to another type reference, which are nested types, are
                        // skipped and get no stub.
                        if (tr.ResolutionScope.Kind != HandleKind.AssemblyReference) continue;
                        if (md.GetString(md.GetAssemblyReference((AssemblyReferenceHandle)tr.ResolutionScope).Name) != name) continue;
                        string full = md.GetString(tr.Namespace) + "." + md.GetString(tr.Name);
                        // A second reference with the same full name would make DefineType throw,
                        // so it is skipped. Its handle then has no entry in types, and
                        // constructors referenced through that handle are not defined.
                        if (module.GetType(full) != null) continue;
                        TypeBuilder tb;
                        // Names ending in "Attribute" derive from Attribute so they can still be
                        // read as custom attributes; other classes derive from object. For
                        // example, "FooAttribute" gets Attribute as its base.
                        if (interfaces.Contains(h))
                            tb = module.DefineType(full, TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract);
                        else
                            tb = module.DefineType(full, TypeAttributes.Public, full.EndsWith("Attribute") ? typeof(Attribute) : typeof(object));
                        // Generic arity comes from the backtick suffix. For "Box`2" the tick is at
                        // 3, the suffix "2" gives two parameters, and they are named T0 and T1. A
                        // tick at index 0 is not treated as arity.
                        int tick = full.IndexOf('`');
                        if (tick > 0) tb.DefineGenericParameters(Enumerable.Range(0, int.Parse(full.Substring(tick + 1))).Select(i => "T" + i).ToArray());
                        types[h] = tb;
                    }

                    // The constructors the program calls (its attributes are built when EF reads
                    // them), each doing nothing.
                    var signatures = new Signatures(md, types);
                    // Only ".ctor" references whose parent is one of the stub classes are
                    // considered. Interfaces get no constructors.
                    foreach (MemberReferenceHandle h in md.MemberReferences)
                    {
                        MemberReference mr = md.GetMemberReference(h);
                        if (mr.Parent.Kind != HandleKind.TypeReference || md.GetString(mr.Name) != ".ctor") continue;
                        if (!types.TryGetValue((TypeReferenceHandle)mr.Parent, out TypeBuilder tb) || tb.IsInterface) continue;
                        Type[] parameters;
                        // A parameter that Signatures cannot map throws NotSupportedException, and
                        // that one constructor is left out.
                        try { parameters = mr.DecodeMethodSignature(signatures, null).ParameterTypes.ToArray(); }
                        catch (NotSupportedException) { continue; }
                        ConstructorBuilder ctor = tb.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, parameters);
                        ILGenerator il = ctor.GetILGenerator();
                        il.Emit(OpCodes.Ldarg_0);
                        // Each body only calls the base parameterless constructor and returns, so
                        // all arguments are ignored. NonPublic is needed because Attribute's
                        // constructor is protected.
                        il.Emit(OpCodes.Call, tb.BaseType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null));
                        il.Emit(OpCodes.Ret);
                    }
                    // Each stub derives only from object or Attribute, so the stubs can be created
                    // in any order. This runs after all constructors are defined, because a
                    // created type takes no new members.
                    foreach (TypeBuilder tb in types.Values) tb.CreateType();
                    return asm;
                }
            }
        }
    }
}

namespace QuateFen.Tests
{
    /// <summary>
    /// Reads a constructor's parameter types: primitives, and classes of the facade or of an
    /// assembly that loads.
    /// </summary>
    internal sealed class Signatures : ISignatureTypeProvider<Type, object>
    {
        private readonly MetadataReader _md;
        /// <summary>
        /// Maps the program's type references to the stubs being built, so a constructor parameter
        /// typed with another facade type resolves to its stub.
        /// </summary>
        private readonly Dictionary<TypeReferenceHandle, TypeBuilder> _facade;

        public Signatures(MetadataReader md, Dictionary<TypeReferenceHandle, TypeBuilder> facade) { _md = md; _facade = facade; }

        /// <summary>
        /// IntPtr, UIntPtr and TypedReference fall to the default branch and throw.
        /// </summary>
        public Type GetPrimitiveType(PrimitiveTypeCode typeCode)
        {
            switch (typeCode)
            {
                case PrimitiveTypeCode.Boolean: return typeof(bool);
                case PrimitiveTypeCode.Char: return typeof(char);
                case PrimitiveTypeCode.SByte: return typeof(sbyte);
                case PrimitiveTypeCode.Byte: return typeof(byte);
                case PrimitiveTypeCode.Int16: return typeof(short);
                case PrimitiveTypeCode.UInt16: return typeof(ushort);
                case PrimitiveTypeCode.Int32: return typeof(int);
                case PrimitiveTypeCode.UInt32: return typeof(uint);
                case PrimitiveTypeCode.Int64: return typeof(long);
                case PrimitiveTypeCode.UInt64: return typeof(ulong);
                case PrimitiveTypeCode.Single: return typeof(float);
                case PrimitiveTypeCode.Double: return typeof(double);
                case PrimitiveTypeCode.String: return typeof(string);
                case PrimitiveTypeCode.Object: return typeof(object);
                case PrimitiveTypeCode.Void: return typeof(void);
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Facade stubs win. Otherwise Type.GetType on a name that is not assembly-qualified
        /// searches only the calling assembly and the core library, and anything not found there
        /// throws.
        /// </summary>
        public Type GetTypeFromReference(MetadataReader reader, TypeReferenceHandle handle, byte rawTypeKind)
        {
            if (_facade.TryGetValue(handle, out TypeBuilder tb)) return tb;
            TypeReference tr = reader.GetTypeReference(handle);
            string full = reader.GetString(tr.Namespace) + "." + reader.GetString(tr.Name);
            return Type.GetType(full) ?? throw new NotSupportedException();
        }

        /// <summary>
        /// Single-dimension arrays of mappable element types are accepted, for example a string[]
        /// parameter.
        /// </summary>
        public Type GetSZArrayType(Type elementType) => elementType.MakeArrayType();
        /// <summary>
        /// Every other signature shape throws, which drops that constructor in Resolve.
        /// </summary>
        public Type GetTypeFromDefinition(MetadataReader reader, TypeDefinitionHandle handle, byte rawTypeKind) => throw new NotSupportedException();
        public Type GetTypeFromSpecification(MetadataReader reader, object context, TypeSpecificationHandle handle, byte rawTypeKind) => throw new NotSupportedException();
        public Type GetArrayType(Type elementType, ArrayShape shape) => throw new NotSupportedException();
        public Type GetByReferenceType(Type elementType) => throw new NotSupportedException();
        public Type GetPointerType(Type elementType) => throw new NotSupportedException();
        public Type GetGenericInstantiation(Type genericType, System.Collections.Immutable.ImmutableArray<Type> typeArguments) => throw new NotSupportedException();
        public Type GetGenericMethodParameter(object context, int index) => throw new NotSupportedException();
        public Type GetGenericTypeParameter(object context, int index) => throw new NotSupportedException();
        /// <summary>
        /// Custom modifiers are discarded, so a parameter carrying modreq or modopt is read as its
        /// plain type.
        /// </summary>
        public Type GetModifiedType(Type modifier, Type unmodifiedType, bool isRequired) => unmodifiedType;
        public Type GetPinnedType(Type elementType) => throw new NotSupportedException();
        public Type GetFunctionPointerType(MethodSignature<Type> signature) => throw new NotSupportedException();
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>Declared here: .NET Framework 4.8 lacks it, and the compiler needs only the name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
