/*
 * Adds a Contains overload that takes a StringComparison; it is true when IndexOf finds toCheck.
 */
using System;

public static class StringExtensions
{
	public static bool Contains(this string source, string toCheck, StringComparison comp)
	{
		return source.IndexOf(toCheck, comp) >= 0;
	}
}

namespace StringExtension { }

namespace ExtensionMethods { }
