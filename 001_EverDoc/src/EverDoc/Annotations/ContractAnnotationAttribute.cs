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
		/// Full states are not forced by default.
		/// </summary>
		public ContractAnnotationAttribute([NotNull] string fdt) : this(fdt, false)
		{
		}

		/// <summary>
		/// The contract text is stored as given.
		/// </summary>
		public ContractAnnotationAttribute([NotNull] string fdt, bool forceFullStates)
		{
			FDT = fdt;
			ForceFullStates = forceFullStates;
		}

		public string FDT { get; private set; }

		public bool ForceFullStates { get; private set; }
	}
}
