/*
 * Declares a method attribute that carries a contract string and a flag to force full states. It
 * may be applied several times to one method and is inherited by overrides.
 */
using System;

namespace EverDoc.Annotations
{
	/// <summary>
	/// Indicates exit function contracts.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
	public sealed class ContractAnnotationAttribute : Attribute
	{
		/// <summary>
		/// Chains to the two-argument constructor with ForceFullStates set to false.
		/// </summary>
		public ContractAnnotationAttribute([NotNull] string contract) : this(contract, false)
		{
		}

		public ContractAnnotationAttribute([NotNull] string contract, bool forceFullStates)
		{
			Contract = contract;
			ForceFullStates = forceFullStates;
		}

		public string Contract { get; private set; }

		public bool ForceFullStates { get; private set; }
	}
}
