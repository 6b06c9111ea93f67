/*
 * Maps each output plane name to the (source plane, weight) pairs that define it. The indexer's
 * getter throws ArgumentException for an unknown name instead of returning null, and its setter
 * replaces the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelbeTor
{
  public class UnmixingDescription
  {
    public struct PlaneInputs
    {
      public string Plane;
      public double Weight;

      public PlaneInputs(string name, double weight)
      {
        Plane = name;
        Weight = weight;
      }
    }

    private Dictionary<string, PlaneInputs[]> dictionary = new Dictionary<string, PlaneInputs[]>();

    public PlaneInputs[] this[string name]
    {
      get
      {
        if (dictionary.ContainsKey(name))
        {
          return dictionary[name];
        }
        else
        {
          throw new ArgumentException("No inputs for " + name + " exist.");
        }
      }
      set
      {
        SetAllInputs(name, value);
      }
    }

    public void AddInput(string name, PlaneInputs inputsToPlane)
    {
      // Appending copies into a new array each time; repeated pairs are kept.
      var new_entry = dictionary.ContainsKey(name)
        ? dictionary[name].Concat(new[]{ inputsToPlane }).ToArray()
        : new[] { inputsToPlane };
      dictionary[name] = new_entry;
    }

    public void SetAllInputs(string name, IEnumerable<PlaneInputs> inputs)
    {
      // ToArray snapshots the inputs, so later changes to the passed sequence are not seen.
      dictionary[name] = inputs.ToArray();
    }
  }
}
