using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace FenteRia
{
  /// <summary>
  /// Our priority queue needs a circular collection that it can cycle through repeatedly until all the
  /// nodes on the heap have been iterated over.  Using the IEnumerable interface, I found this nice approach.
  /// To use, add items to a List and then construct the circular collection from it.  Then just Foreach over it.
  ///
  /// THIS CIRCULAR COLLECTION IS READ-ONLY
  ///
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public class CircularCollection<T> : IEnumerable<T>
  {
    #region construction

    /// <summary>
    /// Construct a new circular collection by providing the list or other collection object to enumerate.
    /// </summary>
    /// <param name="items"></param>
    /// <param name="maxIterations">The number of times you want Foreach to iterate through the elements</param>
    public CircularCollection(IEnumerable<T> items, int maxIterations = 1000)
    {
      // An empty collection is rejected because the enumerator would have nothing to cycle over.
      if (!items.Any())
      {
        throw new ArgumentException("Items collection must contain at least one element.");
      }

      // The items are copied once, so later changes to the source collection are not seen.
      m_collection = items.ToArray();
      m_maxIterations = maxIterations;
    }

    #endregion construction

    #region instance methods

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public IEnumerator<T> GetEnumerator()
    {
      return new CircularEnumerator(m_collection, m_maxIterations);
    }

    #endregion instance methods

    #region instance members

    private T[] m_collection;
    private int m_maxIterations;

    #endregion instance members

    public int Period { get { return m_collection.Length; } }

    #region internal classes

    private class CircularEnumerator : IEnumerator<T>
    {
      private T[] m_collection;
      private int m_index;
      private int m_remainingIterations;
      private int m_maxIterations;

      public CircularEnumerator(T[] coll, int maxIter)
      {
        m_collection = coll;
        m_index = -1;
        m_remainingIterations = maxIter;
        m_maxIterations = maxIter;
      }

      public T Current { get { return m_collection[m_index]; } }

      object IEnumerator.Current { get { return Current; } }

      public void Dispose() { }

      public bool MoveNext()
      {
        // A limit below 1 yields nothing at all.
        if (m_maxIterations < 1)
        {
          return false;
        }

        // With maxIterations of 2 over {a, b}, the sequence is a, b, a; each wrap uses up one
        // pass, and enumeration ends when the wrap brings the count to zero, so it gives
        // maxIterations - 1 full passes plus one element.
        m_index++;
        if (m_index == m_collection.Length)
        {
          m_remainingIterations--;
          m_index = 0;
          return m_remainingIterations > 0;
        }

        return true;
      }
      public void Reset()
      {
        m_index = -1;
        m_remainingIterations = m_maxIterations;
      }
    }

    #endregion internal classes
  }
}
