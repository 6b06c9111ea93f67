/*
 * Numbers eight statistic kinds 0 to 7; the aliases reuse those values.
 */
using System;
using FenteRia;


namespace Cyvirel.ImageMath
  {
  #region Enum(s)
  public enum STAT : int
    {
    Mean = 0, StdDev = 1, Max = 2, Min = 3, Sum = 4, PixCnt = 5, SumSquared = 6, MeanAbs = 7,
    /// <summary>
    /// Equals 8, the count of the kinds above it.
    /// </summary>
    ITEM_COUNT,
    // The spellings other parts use:
    MEAN = Mean, STD = StdDev, MAX = Max, MIN = Min, TOTAL = Sum, AREA = PixCnt, Area = PixCnt, Count = PixCnt
    };
  #endregion enum(s)
  }
