using System;

namespace EverDoc.Annotations;

/// <summary>
/// Marks a value that is never null (code-analysis annotation, no run-time effect).
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
                AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
public sealed class NotNullAttribute : Attribute
{
}

/// <summary>
/// Marks the method that raises PropertyChanged (code-analysis annotation, no run-time effect).
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
{
}
