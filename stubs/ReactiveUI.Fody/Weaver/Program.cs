// Part of the stand-in for the ReactiveUI.Fody package, which is not served. Rewrites a built
// assembly in place: a [Reactive] auto-property setter becomes RaiseAndSetIfChanged on its backing
// field, and an [ObservableAsProperty] getter first reads the helper field "$Name" that ToPropertyEx
// fills. The attributes are taken off, so a second run over the same assembly changes nothing.
// Usage: ReactiveUI.Fody.Weaver <assembly> <file listing the referenced assemblies, one a line>
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

namespace ReactiveUI.Fody.Weaver;

internal static class Program
{
    /// <summary>
    /// This weaver runs as its own process, taking the assembly path and a references file.
    /// ReactiveUI.Fody instead runs as a Fody add-in inside the build and is configured through
    /// FodyWeavers.xml. The exit code is 2 for wrong usage, 1 for any error and 0 otherwise.
    /// </summary>
    private static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: ReactiveUI.Fody.Weaver <assembly> <references file>");
            return 2;
        }

        try
        {
            var references = File.ReadAllLines(args[1]).Where(line => line.Length > 0);
            return new ModuleWeaver(args[0], references).Run();
        }
        catch (Exception e)
        {
            Console.WriteLine($"{args[0]}: error RXFODY0: {e}");
            return 1;
        }
    }
}

internal sealed class ModuleWeaver(string assemblyPath, IEnumerable<string> references)
{
    private const string ReactiveAttribute = "ReactiveUI.Fody.Helpers.ReactiveAttribute";
    private const string ObservableAsPropertyAttribute = "ReactiveUI.Fody.Helpers.ObservableAsPropertyAttribute";
    private const string HelperType = "ReactiveUI.Fody.Helpers.ObservableAsPropertyExHelper`1";

    private readonly List<string> _errors = [];
    private ModuleDefinition _module = null!;
    private ReferenceResolver _resolver = null!;

    public int Run()
    {
        var pdbPath = Path.ChangeExtension(assemblyPath, ".pdb");
        var hasPdb = File.Exists(pdbPath);
        using var resolver = _resolver = new ReferenceResolver(references);
        using var module = _module = Read(hasPdb ? File.ReadAllBytes(pdbPath) : null);

        var woven = 0;
        foreach (var type in module.GetTypes())
        {
            foreach (var property in type.Properties)
            {
                var reactive = FindAttribute(property, ReactiveAttribute);
                var observable = FindAttribute(property, ObservableAsPropertyAttribute);
                if (reactive == null && observable == null)
                {
                    continue;
                }

                if (!IsReactiveObject(type))
                {
                    Error(property, "its type does not implement ReactiveUI.IReactiveObject");
                    continue;
                }

                if (reactive != null)
                {
                    WeaveSetter(type, property);
                    property.CustomAttributes.Remove(reactive);
                }

                if (observable != null)
                {
                    WeaveGetter(type, property);
                    property.CustomAttributes.Remove(observable);
                }

                woven++;
            }
        }

        foreach (var error in _errors)
        {
            Console.WriteLine(error);
        }

        if (_errors.Count > 0)
        {
            return 1;
        }

        if (woven > 0)
        {
            Write(module, pdbPath);
            Console.WriteLine($"ReactiveUI.Fody: wove {woven} properties of {assemblyPath}");
        }

        return 0;
    }

    private ModuleDefinition Read(byte[]? pdb)
    {
        var bytes = File.ReadAllBytes(assemblyPath);
        try
        {
            return ModuleDefinition.ReadModule(new MemoryStream(bytes), new ReaderParameters
            {
                AssemblyResolver = _resolver,
                ReadingMode = ReadingMode.Immediate,
                ReadSymbols = true,
                SymbolReaderProvider = pdb != null ? new PortablePdbReaderProvider() : new EmbeddedPortablePdbReaderProvider(),
                SymbolStream = pdb != null ? new MemoryStream(pdb) : null,
            });
        }
        catch (SymbolsNotFoundException)
        {
            return ModuleDefinition.ReadModule(new MemoryStream(bytes), new ReaderParameters
            {
                AssemblyResolver = _resolver,
                ReadingMode = ReadingMode.Immediate,
            });
        }
    }

    private void Write(ModuleDefinition module, string pdbPath)
    {
        var image = new MemoryStream();
        var symbols = new MemoryStream();
        var separatePdb = module.SymbolReader is PortablePdbReader;
        var parameters = new WriterParameters { WriteSymbols = module.HasSymbols };
        if (module.HasSymbols)
        {
            parameters.SymbolWriterProvider = separatePdb ? new PortablePdbWriterProvider() : new EmbeddedPortablePdbWriterProvider();
            if (separatePdb)
            {
                parameters.SymbolStream = symbols;
            }
        }

        module.Write(image, parameters);
        File.WriteAllBytes(assemblyPath, image.ToArray());
        if (module.HasSymbols && separatePdb)
        {
            File.WriteAllBytes(pdbPath, symbols.ToArray());
        }
    }

    // set { this.RaiseAndSetIfChanged(ref <Name>k__BackingField, value, "Name"); }
    private void WeaveSetter(TypeDefinition type, PropertyDefinition property)
    {
        var setter = property.SetMethod;
        if (setter == null)
        {
            return;
        }

        var backingField = setter.HasBody
            ? setter.Body.Instructions
                .Where(i => i.OpCode == OpCodes.Stfld)
                .Select(i => ((FieldReference)i.Operand).Resolve())
                .FirstOrDefault(f => f != null && f.Name == $"<{property.Name}>k__BackingField")
            : null;
        if (setter.IsStatic || backingField == null)
        {
            Error(property, "[Reactive] needs an instance auto-property");
            return;
        }

        var raiseAndSetIfChanged = new GenericInstanceMethod(_module.ImportReference(
            FindType("ReactiveUI", "ReactiveUI.IReactiveObjectExtensions").Methods.Single(m =>
                m.Name == "RaiseAndSetIfChanged" && m.GenericParameters.Count == 2 && m.Parameters.Count == 4)));
        raiseAndSetIfChanged.GenericArguments.Add(SelfType(type));
        raiseAndSetIfChanged.GenericArguments.Add(backingField.FieldType);

        var firstPoint = setter.DebugInformation.SequencePoints.FirstOrDefault();
        var body = setter.Body;
        body.Instructions.Clear();
        body.ExceptionHandlers.Clear();
        body.Variables.Clear();
        var il = body.GetILProcessor();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldflda, FieldOf(type, backingField));
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Ldstr, property.Name);
        il.Emit(OpCodes.Call, raiseAndSetIfChanged);
        il.Emit(OpCodes.Pop);
        il.Emit(OpCodes.Ret);

        setter.DebugInformation.SequencePoints.Clear();
        setter.DebugInformation.Scope = null;
        if (firstPoint != null)
        {
            setter.DebugInformation.SequencePoints.Add(new SequencePoint(body.Instructions[0], firstPoint.Document)
            {
                StartLine = firstPoint.StartLine,
                StartColumn = firstPoint.StartColumn,
                EndLine = firstPoint.EndLine,
                EndColumn = firstPoint.EndColumn,
            });
        }
    }

    // get { if ($Name != null) return $Name.Value; <the getter as written> }
    private void WeaveGetter(TypeDefinition type, PropertyDefinition property)
    {
        var getter = property.GetMethod;
        if (getter == null || getter.IsStatic || !getter.HasBody)
        {
            Error(property, "[ObservableAsProperty] needs an instance property with a getter body");
            return;
        }

        var helperDefinition = FindType("ReactiveUI.Fody", HelperType);
        var helperType = _module.ImportReference(helperDefinition).MakeGenericInstanceType(property.PropertyType);
        var field = new FieldDefinition("$" + property.Name, FieldAttributes.Private, helperType);
        type.Fields.Add(field);
        var fieldReference = FieldOf(type, field);

        var openGetValue = _module.ImportReference(helperDefinition.Properties.Single(p => p.Name == "Value").GetMethod);
        var getValue = new MethodReference(openGetValue.Name, openGetValue.ReturnType, helperType) { HasThis = true };

        var body = getter.Body;
        body.SimplifyMacros();
        var written = body.Instructions[0];
        var il = body.GetILProcessor();
        il.InsertBefore(written, il.Create(OpCodes.Ldarg_0));
        il.InsertBefore(written, il.Create(OpCodes.Ldfld, fieldReference));
        il.InsertBefore(written, il.Create(OpCodes.Brfalse, written));
        il.InsertBefore(written, il.Create(OpCodes.Ldarg_0));
        il.InsertBefore(written, il.Create(OpCodes.Ldfld, fieldReference));
        il.InsertBefore(written, il.Create(OpCodes.Callvirt, getValue));
        il.InsertBefore(written, il.Create(OpCodes.Ret));
        body.OptimizeMacros();
    }

    private bool IsReactiveObject(TypeDefinition type)
    {
        for (var current = type; current != null; current = current.BaseType?.Resolve())
        {
            if (current.Interfaces.Any(i => Implements(i.InterfaceType)))
            {
                return true;
            }
        }

        return false;
    }

    private static bool Implements(TypeReference interfaceType) =>
        interfaceType.FullName == "ReactiveUI.IReactiveObject"
        || (interfaceType.Resolve()?.Interfaces.Any(i => Implements(i.InterfaceType)) ?? false);

    private TypeDefinition FindType(string assemblyName, string fullName) =>
        _resolver.Resolve(new AssemblyNameReference(assemblyName, null))?.MainModule.GetType(fullName)
        ?? throw new InvalidOperationException($"{fullName} not found: is {assemblyName} referenced?");

    private static TypeReference SelfType(TypeDefinition type) =>
        type.HasGenericParameters ? type.MakeGenericInstanceType([.. type.GenericParameters]) : type;

    private static FieldReference FieldOf(TypeDefinition type, FieldDefinition field) =>
        type.HasGenericParameters ? new FieldReference(field.Name, field.FieldType, SelfType(type)) : field;

    private static CustomAttribute? FindAttribute(PropertyDefinition property, string fullName) =>
        property.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == fullName);

    private void Error(PropertyDefinition property, string message)
    {
        var point = (property.SetMethod ?? property.GetMethod)?.DebugInformation.SequencePoints.FirstOrDefault();
        var location = point != null ? $"{point.Document.Url}({point.StartLine},{point.StartColumn})" : assemblyPath;
        _errors.Add($"{location}: error RXFODY1: {property.DeclaringType.FullName}.{property.Name}: {message}");
    }
}

// Resolves assemblies from the reference list the compiler was given.
internal sealed class ReferenceResolver : IAssemblyResolver
{
    private readonly Dictionary<string, string> _paths = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, AssemblyDefinition> _loaded = new(StringComparer.OrdinalIgnoreCase);

    public ReferenceResolver(IEnumerable<string> references)
    {
        foreach (var path in references)
        {
            _paths.TryAdd(Path.GetFileNameWithoutExtension(path), path);
        }
    }

    public AssemblyDefinition Resolve(AssemblyNameReference name) => Resolve(name, new ReaderParameters());

    public AssemblyDefinition Resolve(AssemblyNameReference name, ReaderParameters parameters)
    {
        if (_loaded.TryGetValue(name.Name, out var assembly))
        {
            return assembly;
        }

        if (!_paths.TryGetValue(name.Name, out var path))
        {
            return null!;
        }

        assembly = AssemblyDefinition.ReadAssembly(path, new ReaderParameters { AssemblyResolver = this });
        _loaded.Add(name.Name, assembly);
        return assembly;
    }

    public void Dispose()
    {
        foreach (var assembly in _loaded.Values)
        {
            assembly.Dispose();
        }
    }
}
