/*
 * A module-level attribute, allowed once per module, holding one read-only integer version set at
 * construction.
 */
using System;

namespace App.Contracts
{
	[Marker]
	[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
	internal sealed class ModuleVersionAttribute : Attribute
	{
		public readonly int Version;

		public ModuleVersionAttribute(int version)
		{
			Version = version;
		}
	}
}
