/*
 * Repeats a fixed snapshot of items in order for a bounded number of full passes. The constructor
 * copies the source into an array. Each GetEnumerator call returns a fresh Enumerator over that
 * shared array, with its own position and pass countdown, so several enumerations can run
 * independently.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using d=AstBuilder.Crypto.d; // MAINTAINED AUTOMATICALLY BY CRYPTOR, CAN BE DELETED
#nullable enable
namespace FenteRia {

  /// <summary>
  /// Collection class which enumerates over the supplied collection, over and over,
  /// up to a maximum number of iterations.
  /// Usage: 
  ///   var cc = new CircularCollection( new [] {1, 4, 6, 12, 5, 6 } );
  ///   var result = cc.Take(10).ToList();
  /// </summary>
  public class CircularCollection<T> : IEnumerable<T> {

    T[] Items;
    int Iterations;

    public CircularCollection(IEnumerable<T> items, int maxIterations = 1000) {

      // An empty source throws ArgumentException, so the array always holds at least one item.
      if (!items.Any()) {
        throw new ArgumentException(d.ct(-2074097453));
      }

      Items = items.ToArray();
      Iterations = maxIterations;
    }

    public int Period {

      get {

        return this.Items.Length;
      }
    }

    IEnumerator IEnumerable.GetEnumerator() {

      return this.GetEnumerator();
    }

    public IEnumerator<T> GetEnumerator() {

      var items = this.Items;
      var maxIterations = this.Iterations;
      return new Enumerator(items, maxIterations);
    }


    class Enumerator : IEnumerator<T> {

      #region IEnumerator<T> Members

      T[] Items;
      int CurrPosition;
      int IterationsCountDown;
      int MaxIterations;

      public Enumerator(T[] items, int maxIterations) {

        Items = items;
        CurrPosition = -1;
        IterationsCountDown = maxIterations;
        MaxIterations = maxIterations;
      }

      /// <summary>
      /// Valid only after MoveNext has returned true; before that CurrPosition is -1.
      /// </summary>
      public T Current {

        get {

          var result = Items[CurrPosition];
          return result;
        }
      }

      #endregion

      #region IEnumerator Members

      object IEnumerator.Current {

        get {

          return Current;
        }
      }

      /// <summary>
      /// With 3 items and maxIterations 2, positions 0,1,2,0,1,2 are yielded: each wrap past the
      /// end decrements the countdown and resets to 0, and the wrap that reaches 0 returns false,
      /// so maxIterations counts complete passes; a value below 1 yields nothing.
      /// </summary>
      public bool MoveNext() {

        if (MaxIterations < 1)
          return false;

        CurrPosition++;
        if (CurrPosition == Items.Length) {
          this.IterationsCountDown--;
          this.CurrPosition = 0;
          return this.IterationsCountDown > 0;
        }

        return true;
      }

      public void Reset() {
        CurrPosition = -1;
        IterationsCountDown = MaxIterations;
      }

      #endregion


      #region IDisposable Members

      public void Dispose() {
      }

      #endregion
    }
  }
}
