/*
 * Yields seven fixed integers, two of them XORed with the seed, which StringDecryptor folds into
 * its hash.
 */
using System.Collections.Generic;

internal static class KeySequence
{
	internal static IEnumerable<int> Values(int seed)
	{
		yield return -254093634;
		yield return -1264318764;
		yield return seed ^ -1543761679;
		yield return -1210749062;
		yield return seed ^ 154901493;
		yield return 195026581;
		yield return -1345136893;
	}
}
