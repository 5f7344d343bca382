/*
 * Declares an empty custom attribute with the default usage settings.
 */
using System;

namespace App.Contracts
{
	public class InfoAttribute : Attribute
	{
	}
}
