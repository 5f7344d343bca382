/*
 * Declares LocalizedBase as a subclass of Strings that adds no members of its own.
 */
using Protocols;

namespace Profiles
{
	public class LocalizedBase : Strings
	{
	}
}
