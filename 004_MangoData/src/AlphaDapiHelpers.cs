/*
 * Extension methods that sort names with the comparers above. Each key is lowercased first, so the
 * comparers see only lowercase text, and sorting is deferred and stable.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mango.Data
{
	public static class AlphaDapiHelpers
	{
		public static IEnumerable<string> InAlphaDapiOrder(this IEnumerable<string> args)
		{
			return args.OrderBy(a => a.ToLowerInvariant(), new AlphaDapiComparer());
		}
		public static IEnumerable<string> InAlphaDapiAFOrder(this IEnumerable<string> args)
		{
			return args.OrderBy(a => a.ToLowerInvariant(), new AlphaDapiAFComparer());
		}
	}
}
