/*
 * Static rule sets that fill a WeightedTable<CullMode> with weights for a position. Each matches
 * the RuleHandler signature, so any one can be passed where a handler is expected. SetSlopeRules
 * and SetSteepRules derive weights from how close bounds.Y is to either 0 or size; the others
 * ignore bounds and size.
 */
using System.Linq;
using App.Contracts;
using Profiles;
using Discord;
using Protocols;
using Contracts;

namespace Rendering
{
	public class CellRules
	{
		public delegate void RuleHandler ( WeightedTable<CullMode> table ,GridBounds bounds ,int size );
		static readonly Scalar Threshold = Scalar.Small;

		public static void SetDefaults ( WeightedTable <CullMode> table , GridBounds bounds, int size )
		{
			table.Add ( CullMode.Water, Scalar.Small );
			table.Add ( CullMode.Stone );
			table.Add ( CullMode.Sand );
			table.Add ( CullMode.Forest, (Scalar)2  );
			table.Add ( CullMode.Road, Scalar.Ratio( 6, 5 ) );
		}
		public static void SetSlopeRules ( WeightedTable <CullMode> table , GridBounds bounds, int size )
		{
			// Example with size 100: bounds.Y 25 gives distance 25, edge 1 - 50/100 = 0.5 and
			// center 0.5. Y 50 gives edge 0 and center 1; Y 0 gives edge 1 and center 0.
			Scalar distance = Scalar.Min ( bounds.Y, (Scalar)size - bounds.Y );
			Scalar edge = Scalar.One ( ) - distance * (Scalar)2 / (Scalar)size ;
			// Clamped to 0..1, so a Y outside 0..size, where distance turns negative, still yields
			// an edge of 1.
			edge = Scalar.Max ( Scalar.Min ( Scalar.One ( ) , edge ) , Scalar.Zero ( ) ) ;
			Scalar center = Scalar.One ( ) - edge ;
			// Near either end of the range center falls below Threshold, and Road and Sand get
			// weight 5. The other three weights scale with center and vanish at the ends.
			if ( center < Threshold ) {
				table.Add ( CullMode.Road, (Scalar)5 );
				table.Add ( CullMode.Sand, (Scalar)5 );
			}
			table.Add ( CullMode.Water, Scalar.Ratio ( 3, 20 ) * center );
			table.Add ( CullMode.Stone, Scalar.Ratio ( 1, 5 ) * center );
			table.Add ( CullMode.Forest, Scalar.Ratio ( 9, 20 ) * center );
		}
		public static void SetSteepRules ( WeightedTable<CullMode> table , GridBounds bounds, int size )
		{
			Scalar distance = Scalar.Min ( bounds.Y, (Scalar)size - bounds.Y );
			Scalar edge = Scalar.One ( ) - distance * (Scalar)2 / (Scalar)size ;
			edge = Scalar.Max ( Scalar.Min ( Scalar.One ( ) , edge ) , Scalar.Zero ( ) ) ;
			// Mirror of SetSlopeRules: the middle of the range, where edge is small, gets Road and
			// Sand at 5, and the other weights grow toward the ends.
			if ( edge < Threshold ) {
				table.Add ( CullMode.Road, (Scalar)5 );
				table.Add ( CullMode.Sand, (Scalar)5 );
			}
			table.Add ( CullMode.Water, Scalar.Ratio ( 3, 20 ) * edge );
			table.Add ( CullMode.Stone, Scalar.Ratio ( 1, 5 ) * edge );
			table.Add ( CullMode.Forest, Scalar.Ratio ( 9, 20 ) * edge );
		}
		public static void SetBlockedRules ( WeightedTable <CullMode> table , GridBounds bounds, int size )
		{
			table.Add ( CullMode.Blocked );
		}

		public static void SetUniformRules ( WeightedTable<CullMode> table , GridBounds bounds, int size )
		{
			table.Add ( CullMode.Water, Scalar.One ( ) );
			table.Add ( CullMode.Stone, Scalar.One ( ) );
			table.Add ( CullMode.Sand, Scalar.One ( ) );
			table.Add ( CullMode.Forest, Scalar.Small );
			table.Add ( CullMode.Road, Scalar.Small );
		}

		public static void SetFlatRules ( WeightedTable<CullMode> table , GridBounds bounds, int size )
		{
			table.Add ( CullMode.Water );
		}
	}
}
