/*
 * Defines TimelineFieldAttribute, a marker attribute with no members and no AttributeUsage, so
 * default usage applies.
 */
using System;

namespace Protocols
{
	public class TimelineFieldAttribute : Attribute
	{
	}
}
