using System;

namespace JetBrains.Annotations
{
	/// <summary>
	/// Specifies the condition an assertion method checks.
	/// </summary>
	internal enum AssertionConditionType
	{
		/// <summary>
		/// These numbers are read by the analysis tool and must not change.
		/// </summary>
		IS_TRUE = 0,
		IS_FALSE = 1,
		IS_NULL = 2,
		IS_NOT_NULL = 3,
	}

	/// <summary>
	/// Specifies how a method accesses a collection.
	/// </summary>
	[Flags]
	internal enum CollectionAccessType
	{
		None = 0,
		Read = 1,
		ModifyExistingContent = 2,
		/// <summary>
		/// 6 includes the ModifyExistingContent bit (2) plus 4.
		/// </summary>
		UpdatedContent = 6,
	}

	/// <summary>
	/// Specifies the kinds of implicit use of a symbol.
	/// </summary>
	[Flags]
	internal enum ImplicitUseKindFlags
	{
		/// <summary>
		/// 7 is Access, Assign and InstantiatedWithFixedConstructorSignature together.
		/// </summary>
		Default = 7,
		Access = 1,
		Assign = 2,
		InstantiatedWithFixedConstructorSignature = 4,
		InstantiatedNoFixedConstructorSignature = 8,
	}

	/// <summary>
	/// Specifies which targets an implicit use applies to.
	/// </summary>
	[Flags]
	internal enum ImplicitUseTargetFlags
	{
		Default = 1,
		/// <summary>
		/// Itself shares the value 1 with Default.
		/// </summary>
		Itself = 1,
		Members = 2,
		/// <summary>
		/// 3 is Itself together with Members.
		/// </summary>
		WithMembers = 3,
	}
}
