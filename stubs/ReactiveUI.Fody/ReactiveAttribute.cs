// Stand-in for the ReactiveUI.Fody package, which is not served. The weaver in Weaver/ makes the
// setter of a property marked with this attribute raise change notifications.
namespace ReactiveUI.Fody.Helpers;

[AttributeUsage(AttributeTargets.Property)]
public sealed class ReactiveAttribute : Attribute;
