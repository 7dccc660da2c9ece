/*
 * Two flag enums whose members are single bits that combine with bitwise OR, and each has a
 * Default preset built from them.
 */
using System;

namespace EverDoc.Annotations;

[Flags]
public enum ImplicitUseKindFlags
{
    /// <summary>
    /// Default is 1 | 2 | 4 = 7, so it leaves out the value 8.
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

    Access = 1,

    Assign = 2,

    InstantiatedWithFixedConstructorSignature = 4,

    InstantiatedNoFixedConstructorSignature = 8
}

[Flags]
public enum ImplicitUseTargetFlags
{
    Default = Itself,

    Itself = 1,

    Members = 2,

    WithMembers = Itself | Members
}
