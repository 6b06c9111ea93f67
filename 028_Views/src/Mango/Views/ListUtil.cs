/*
 * Two list helpers: one copies a list and keeps null as null; the other compares two lists by
 * count and membership rather than by order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mango.Views
{
	public static class ListUtil
	{
		public static List<T> SafeClone<T>( IList<T> list )
		{
			if( list == null )
				return null;

			var nList = new List<T>( list.Count );
			foreach( T t in list )
			{ nList.Add( t ); }
			return nList;
		}

		public static bool ElementsEqual<T>( IList<T> lhs, IList<T> rhs )
			where T : IEquatable<T>
		{
			if( lhs == rhs )
				return true;
			if( lhs == null || rhs == null )
				return false;
			if( lhs.Count != rhs.Count )
				return false;
			foreach( T l in lhs )
			{
				// Each lhs element only has to appear somewhere in rhs, so [a, a, b] and [a, b, b]
				// count as equal.
				if( !rhs.Contains( l ) )
					return false;
			}
			return true;
		}
	}
}
