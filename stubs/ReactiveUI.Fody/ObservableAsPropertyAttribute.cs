// Stand-in for the ReactiveUI.Fody package, which is not served. The weaver in Weaver/ gives a
// property marked with this attribute a helper field that ToPropertyEx fills and the getter reads.
namespace ReactiveUI.Fody.Helpers;

[AttributeUsage(AttributeTargets.Property)]
public sealed class ObservableAsPropertyAttribute : Attribute;
