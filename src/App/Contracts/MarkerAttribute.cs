/*
 * An empty internal attribute class that is marked with itself.
 */
using System;

namespace App.Contracts
{
	[Marker]
	internal sealed class MarkerAttribute : Attribute
	{
		public MarkerAttribute()
		{
		}
	}
}
