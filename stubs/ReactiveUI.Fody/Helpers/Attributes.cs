// Stand-in for the ReactiveUI.Fody package's helpers (not served by any registry): the markers
// that the weaver in ../Weaver and ToPropertyEx act on.
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>
    /// The weaver makes the setter of a property so marked raise property changes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a read-only property that ToPropertyEx feeds from an observable.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class ObservableAsPropertyAttribute : Attribute
    {
    }
}
