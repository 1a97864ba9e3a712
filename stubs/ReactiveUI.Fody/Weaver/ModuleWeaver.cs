// Stand-in for the ReactiveUI.Fody package's weaver (not served by any registry), run by Fody
// on the app's assembly: the setter of each [Reactive] auto-property becomes
// this.RaiseAndSetIfChanged(ref backingField, value, "Name").
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

public class ModuleWeaver : BaseModuleWeaver
{
    public override void Execute()
    {
        var raiseAndSet = ModuleDefinition.ImportReference(
            FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions").Methods.Single(x => x.Name == "RaiseAndSetIfChanged"));
        // Only [Reactive] setters are rewritten; ReactiveUI.Fody's weaver also rewrites
        // [ObservableAsProperty] getters, which here ToPropertyEx feeds by reflection instead.
        foreach (var type in ModuleDefinition.GetTypes())
        {
            foreach (var property in type.Properties.Where(IsReactive))
            {
                var field = type.Fields.SingleOrDefault(x => x.Name == $"<{property.Name}>k__BackingField");
                if (field == null || property.SetMethod == null)
                {
                    WriteError($"[Reactive] {type.FullName}.{property.Name} needs an auto-property with a setter");
                    continue;
                }
                var call = new GenericInstanceMethod(raiseAndSet);
                call.GenericArguments.Add(type);
                call.GenericArguments.Add(property.PropertyType);
                var body = property.SetMethod.Body;
                body.Instructions.Clear();
                body.Variables.Clear();
                body.ExceptionHandlers.Clear();
                var il = body.GetILProcessor();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldflda, field);
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldstr, property.Name);
                il.Emit(OpCodes.Call, call);
                il.Emit(OpCodes.Pop);
                il.Emit(OpCodes.Ret);
                body.OptimizeMacros();
            }
        }
    }

    static bool IsReactive(PropertyDefinition property) =>
        property.CustomAttributes.Any(x => x.AttributeType.FullName == "ReactiveUI.Fody.Helpers.ReactiveAttribute");

    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "ReactiveUI";
    }

    public override bool ShouldCleanReference => false;
}
