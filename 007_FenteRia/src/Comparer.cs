/*
 * Adapts a delegate to IComparer<T>, so a lambda returning negative, zero or positive can drive
 * sorting; Compare forwards both arguments unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using d=AstBuilder.Crypto.d; // MAINTAINED AUTOMATICALLY BY CRYPTOR, CAN BE DELETED
#nullable enable
namespace FenteRia {
  public class Comparer<T> : IComparer<T> {

    private Func<T, T, int> func;

    public Comparer(Func<T, T, int> func) {
      this.func = func;
    }

    public int Compare(T a, T b) {
      var result = this.func(a, b);
      return result;
    }
  }
}
