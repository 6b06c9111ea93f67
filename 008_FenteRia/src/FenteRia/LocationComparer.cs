using System.Collections.Generic;

namespace FenteRia
{
  public class LocationComparer<T> : IEqualityComparer<T> where T: IDistanceMetric<T>
  {
    public LocationComparer(float epsilon)
    {
      m_epsilon = epsilon;
    }
    
    public LocationComparer()
    {
      // With float.Epsilon only a distance of exactly zero counts as equal.
      m_epsilon = float.Epsilon;
    }
    
    public bool Equals(T a, T b)
    {
      return a.DistanceTo(b) < m_epsilon;
    }
    
    public int GetHashCode(T obj)
    {
      // Equal-by-distance items must share a hash, and distance alone gives no finer key, so
      // every item hashes alike.
      return 0;
    }
    
    private float m_epsilon;
  }
}
