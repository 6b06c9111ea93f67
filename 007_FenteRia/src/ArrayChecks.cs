using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class ArrayChecks
{
	/// <summary>
	/// Determines whether an array has any elements.
	/// </summary>
	/// <typeparam name="T">The type of element stored in the array.</typeparam>
	/// <param name="source">The array to test.</param>
	/// <returns><see langword="true"/> if the array has any elements; otherwise, <see langword="false"/>.</returns>
	internal static bool IsNonEmpty<T>(T[] source)
	{
		// A null array throws ArgumentNullException rather than counting as empty. Only Length is
		// read, never the elements.
		if (source == null)
		{
			throw new ArgumentNullException();
		}
		return source.Length != 0;
	}
}
