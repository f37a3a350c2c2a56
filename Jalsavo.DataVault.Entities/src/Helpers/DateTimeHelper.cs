/*
 * Packs a DateTimeOffset's own components, with no conversion to UTC, into decimals whose digits
 * read yyyyMMddHHmmssfff; e.g. components 1-02-03 04:05:06.007 give 10203040506007. ToNumericDate
 * keeps only the date digits, ToNumericTime only the time digits, and the two add up to ToNumeric.
 */
using System;

namespace Jalsavo.DataVault.Entities.Helpers
{
	public static class DateTimeHelper
	{
		public static decimal ToNumeric(
			this DateTimeOffset dt)
		{
			return (decimal)dt.Year * 10000000000000M + (decimal)dt.Month * 100000000000M + (decimal)dt.Day * 1000000000M +
				   (dt.Hour * 10000000M + (decimal)dt.Minute * 100000M + (decimal)dt.Second * 1000 + dt.Millisecond);
		}

		public static decimal ToNumericDate(
			this DateTimeOffset dt)
		{
			return (decimal)dt.Year * 10000000000000M + (decimal)dt.Month * 100000000000M + (decimal)dt.Day * 1000000000;
		}

		public static decimal ToNumericTime(
			this DateTimeOffset dt)
		{
			return (decimal)dt.Hour * 10000000M + (decimal)dt.Minute * 100000M + (decimal)dt.Second * 1000 + dt.Millisecond;
		}
	}
}
