/*
 * An empty internal attribute class marked with MarkerAttribute and taking no arguments.
 */
using System;

namespace App.Contracts
{
	[Marker]
	internal sealed class SecondMarkerAttribute : Attribute
	{
		public SecondMarkerAttribute()
		{
		}
	}
}
