/*
 * Declares a marker attribute with no behaviour of its own that carries two public boolean flags,
 * both false unless set where the attribute is applied.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Runtime.CompilerServices;

#nullable disable

namespace bridaNia.RefitInternalGenerated
{
    /// <summary>
    /// It may be placed once per target, on types, members, interfaces and delegates, but not on
    /// assemblies, modules, parameters or return values.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
