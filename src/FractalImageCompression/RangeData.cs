/*
 * Holds one range's match fields and compares two records field by field.
 */
using System;

namespace FractalImageCompression
{
    struct RangeData
	{
		public byte Transform;
		public ushort DomainX, DomainY;
		public short O;
		public float S;

		public bool IsEqualTo(RangeData other)
		{
			// S values may differ by less than 0.02; every other field must match exactly.
			return Transform == other.Transform && DomainX == other.DomainX && DomainY == other.DomainY && O == other.O && Math.Abs(S - other.S) < 0.02f;
		}
    }
}
