// Build step of the UNet stand-in: the calls to [Command] and [ClientRpc] methods of networked behaviours are sent through
// NetworkBehaviour.SendCommandInternal / SendRPCInternal, which run the method's own code (renamed UserCode_<name>) on the
// object's copies at the other end. Usage: UNetWeaver <assembly> <reference folder>...
using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

/// <summary>
/// Rewrites a compiled assembly in place so that each method marked Command or ClientRpc, on a type
/// whose base chain reaches the behaviour base class, becomes a remote call. The original body
/// stays under the name UserCode_&lt;name&gt;. A new method with the old name packs the arguments
/// into an object array and calls the base's send method. Direct calls across the module are then
/// pointed at the new method. A marker type stops a second run from weaving again, and symbols are
/// read and written only when a .pdb sits next to the assembly.
/// </summary>
static class Weaver
{
    const string Behaviour = "UnityEngine.Networking.NetworkBehaviour";

    static int Main(string[] args)
    {
        var resolver = new DefaultAssemblyResolver();
        // Every argument after the assembly path is a search folder, so base types from other
        // assemblies can be resolved when walking inheritance.
        foreach (var dir in args.Skip(1)) resolver.AddSearchDirectory(dir);
        bool symbols = File.Exists(Path.ChangeExtension(args[0], ".pdb"));
        using (var asm = AssemblyDefinition.ReadAssembly(args[0], new ReaderParameters { ReadWrite = true, ReadSymbols = symbols, AssemblyResolver = resolver }))
        {
            var module = asm.MainModule;
            // Without this guard a rerun would wrap the senders themselves, renaming them
            // UserCode_ and sending twice.
            if (module.Types.Any(t => t.Name == "<UNetWoven>")) return 0;
            var woven = 0;
            foreach (var type in module.GetTypes().ToList())
            {
                var root = NetworkBase(type);
                if (root == null) continue;
                // The list is a snapshot because Sender adds methods to this collection while the
                // loop runs.
                foreach (var m in type.Methods.ToList())
                {
                    var cmd = m.CustomAttributes.Any(a => a.AttributeType.FullName == "UnityEngine.Networking.CommandAttribute");
                    var rpc = m.CustomAttributes.Any(a => a.AttributeType.FullName == "UnityEngine.Networking.ClientRpcAttribute");
                    if (!cmd && !rpc) continue;
                    // Takes the first base method with that name, so overloads are not told apart.
                    var send = module.ImportReference(root.Methods.First(x => x.Name == (cmd ? "SendCommandInternal" : "SendRPCInternal")));
                    Redirect(module, m, Sender(module, m, send));
                    woven++;
                }
            }
            module.Types.Add(new TypeDefinition("", "<UNetWoven>", TypeAttributes.NotPublic | TypeAttributes.Sealed | TypeAttributes.Abstract, module.TypeSystem.Object));
            asm.Write(new WriterParameters { WriteSymbols = symbols });
            Console.WriteLine($"UNetWeaver: {woven} remote calls in {Path.GetFileName(args[0])}");
        }
        return 0;
    }

    static TypeDefinition NetworkBase(TypeDefinition type)
    {
        // Climbs base types until the behaviour class is found; an unresolvable base ends the
        // search with null.
        for (var t = type.BaseType; t != null;)
        {
            var d = t.Resolve();
            if (d == null) return null;
            if (d.FullName == Behaviour) return d;
            t = d.BaseType;
        }
        return null;
    }

    // Renames the method to UserCode_<name> and adds in its place one that sends the call with its arguments.
    static MethodDefinition Sender(ModuleDefinition module, MethodDefinition user, MethodReference send)
    {
        var name = user.Name;
        var sender = new MethodDefinition(name, user.Attributes, user.ReturnType);
        foreach (var p in user.Parameters) sender.Parameters.Add(new ParameterDefinition(p.Name, p.Attributes, p.ParameterType));
        user.Name = "UserCode_" + name;
        var il = sender.Body.GetILProcessor();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldstr, name);
        // For Fire(int a, string b) the body is send(this, "Fire", new object[] { (object)a, b }).
        il.Emit(OpCodes.Ldc_I4, sender.Parameters.Count);
        il.Emit(OpCodes.Newarr, module.TypeSystem.Object);
        for (int i = 0; i < sender.Parameters.Count; i++)
        {
            il.Emit(OpCodes.Dup);
            il.Emit(OpCodes.Ldc_I4, i);
            il.Emit(OpCodes.Ldarg, sender.Parameters[i]);
            // Value types must be boxed before stelem.ref can store them in the object array.
            if (sender.Parameters[i].ParameterType.IsValueType) il.Emit(OpCodes.Box, sender.Parameters[i].ParameterType);
            il.Emit(OpCodes.Stelem_Ref);
        }
        il.Emit(OpCodes.Call, send);
        il.Emit(OpCodes.Ret);
        user.DeclaringType.Methods.Add(sender);
        return sender;
    }

    static void Redirect(ModuleDefinition module, MethodDefinition from, MethodDefinition to)
    {
        // Only call and callvirt instructions whose operand is this exact definition are
        // rewritten.
        foreach (var m in module.GetTypes().SelectMany(t => t.Methods).Where(m => m.HasBody && m != to))
            foreach (var ins in m.Body.Instructions)
                if ((ins.OpCode == OpCodes.Call || ins.OpCode == OpCodes.Callvirt) && ins.Operand == from)
                    ins.Operand = to;
    }
}
