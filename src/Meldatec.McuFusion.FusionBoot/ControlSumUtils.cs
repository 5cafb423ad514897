/*
 * The control sum is the XOR of all bytes, seeded with initial; e.g. seed 0x33 over {0x05,0x00}
 * gives 0x36.
 */
using System.Collections.Generic;
using System.Linq;

namespace Meldatec.McuFusion.FusionBoot
{
	internal static class ControlSumUtils
	{
		public static byte ControlSum(this IEnumerable<byte> data)
		{
			return data.ControlSum(0x00);
		}

		public static byte ControlSum(this IEnumerable<byte> data, byte initial)
		{
			return data.Aggregate(initial, (sum, item) => (byte)(sum ^ item));
		}
	}
}
