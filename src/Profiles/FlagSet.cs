/*
 * Four boolean flags, each true by default, written and read as one byte apiece in a fixed order,
 * with helpers to test, clear or set all four and to compare two sets flag by flag.
 */
using System.IO;
using Protocols;
using Profiles;

namespace Profiles
{
	public class FlagSet : ISerializable
	{
		/// <summary>
		/// Must read in the same order Write writes, or flags land in the wrong fields.
		/// </summary>
		public void Read(BinaryReader q)
		{
			this.FirstFlag = q.ReadBoolean();
			this.SecondFlag = q.ReadBoolean();
			this.ThirdFlag = q.ReadBoolean();
			this.FourthFlag = q.ReadBoolean();
		}

		public void Write(BinaryWriter q)
		{
			q.Write(this.FirstFlag);
			q.Write(this.SecondFlag);
			q.Write(this.ThirdFlag);
			q.Write(this.FourthFlag);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool AnySet()
		{
			return this.FirstFlag || this.SecondFlag || this.ThirdFlag || this.FourthFlag;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool NoneSet()
		{
			return !this.AnySet();
		}

		/// <summary>
		/// Null or any non-FlagSet gives false; otherwise all four flags must match.
		/// </summary>
		public override bool Equals(object q)
		{
			if (q is FlagSet)
			{
				FlagSet other = (FlagSet)q;
				return other.FirstFlag == this.FirstFlag && other.SecondFlag == this.SecondFlag && other.ThirdFlag == this.ThirdFlag && other.FourthFlag == this.FourthFlag;
			}
			return false;
		}

		public void Clear()
		{
			this.FirstFlag = false;
			this.SecondFlag = false;
			this.ThirdFlag = false;
			this.FourthFlag = false;
		}

		public void SetAll()
		{
			this.FirstFlag = true;
			this.SecondFlag = true;
			this.ThirdFlag = true;
			this.FourthFlag = true;
		}

		public bool FirstFlag = true;

		public bool SecondFlag = true;

		public bool ThirdFlag = true;

		public bool FourthFlag = true;
	}
}
