/*
 * Minimizes a caller-supplied function of a real vector by the Nelder–Mead downhill simplex
 * method. Optimize builds n+1 vertices around the initial guess and evaluates them. It then loops:
 * it ranks the vertices and stops once the best and worst values agree within a relative
 * tolerance. Otherwise it replaces the worst vertex by reflection, expansion or contraction, or
 * shrinks all vertices toward the best. The vertex array and its parallel value array are shared
 * by the private helpers and updated in place, while SimplexPoint arithmetic returns new points.
 */
using System;

namespace Cyvirel.ImageMath {
  public sealed class NelderMeadSimplex {
    /// <summary>
    /// Keeps the denominator in AtExtreme above zero when the best and worst values are both 0;
    /// that case gives relDiff 0 and counts as converged.
    /// </summary>
    private static readonly double Epsilon = 1e-10;

    public static SimplexResult Optimize(double[] initialParams, double convergenceTolerance,
      int maxEvaluations, Func<double[], double> objectiveFunction, double initialStep = 0.0) {
      if(objectiveFunction == null)
        throw new ArgumentNullException(nameof(objectiveFunction));
      if(initialParams == null)
        throw new ArgumentNullException(nameof(initialParams));

      // The vertex count, n+1 for n parameters. It is also the amount added to the evaluation
      // tally after a shrink.
      int count = initialParams.Length + 1;
      // Initialize search.
      int evaluationCount = 0;
      SimplexTerminationReason terminationReason = SimplexTerminationReason.Unspecified;

      SimplexPoint[] sim = CreateSimplex(initialParams, initialStep);
      double[] evalResults = EvaluateSimplex(sim, objectiveFunction);
      VertexRanking simplexParams;

      // A do-while, so at least one iteration runs even when maxEvaluations is 0 or negative. The
      // last iteration can take the tally past the limit.
      do {
        simplexParams = FindBestWorstNextBestIndices(evalResults);
        if(AtExtreme(convergenceTolerance, simplexParams, evalResults)) {
          terminationReason = SimplexTerminationReason.Converged;
          break;
        }

        //------------------------------------------------------------------------------------------------------------
        // Start of iteration.  Replace the worst simplex vector with something better.
        //------------------------------------------------------------------------------------------------------------
        // First, perform a reflection from the worst vertex, through the centroid of the others.

        // If the reflected point is the best seen, then expand the search from there, searching further along 
        // the same direction for an even better value.
        double valueOfReflectedPoint = Reflect(-1.0, simplexParams, sim, evalResults, objectiveFunction);
        evaluationCount++;
        // Reflect has already stored the reflected point r in the worst slot, since it beat the
        // old worst value. The expansion therefore works from r: with centroid c it tries c + 2(r
        // - c) and keeps it only if it beats r.
        if(valueOfReflectedPoint <= evalResults[simplexParams.BestIndex]) {
          // scale along the path from the centroid through the reflected point through one more time.
          Reflect(2.0, simplexParams, sim, evalResults, objectiveFunction);
          evaluationCount++;
        } else if(valueOfReflectedPoint >= evalResults[simplexParams.SecondWorstIndex]) {
          // This is read after the reflection, so if r replaced the worst vertex, it holds r's
          // value. The contraction below then tries c + 0.5(w - c), where w is whatever vertex is
          // in the worst slot.
          double valueOfWorstPoint = evalResults[simplexParams.WorstIndex];
          // The reflection is no good. Try a contraction along the path from the worst point 
          // through the centroid.
          double valueOfContractedPoint = Reflect(
            0.5, simplexParams, sim, evalResults, objectiveFunction);
          evaluationCount++;
          if(valueOfContractedPoint >= valueOfWorstPoint) {
            // Even the contraction failed.  We know we're close to a local minima, because all the
            // reflections and contractions are getting rejected, so we will do a massive contraction
            // toward the best point. Theoretically, it should end up in the local minimum.
            ContractTowardBestPoint(simplexParams, sim, evalResults, objectiveFunction);
            // A shrink evaluates the n non-best vertices, and the tally is charged count, which is
            // n+1.
            evaluationCount += count;
          }
        }
      } while(evaluationCount < maxEvaluations);

      // Leaving the loop without the break means the tally reached maxEvaluations.
      if(terminationReason != SimplexTerminationReason.Converged) {
        terminationReason = SimplexTerminationReason.MaxFunctionEvaluations;
      }

      // simplexParams holds the ranking taken at the top of the final iteration, and a vertex
      // improved during that iteration is not re-ranked. Coordinates is the vertex's own array,
      // not a copy.
      return new SimplexResult(terminationReason, sim[simplexParams.BestIndex].Coordinates,
        evalResults[simplexParams.BestIndex], evaluationCount);
    }

    /// <summary>
    /// The values line up index for index with sim, a pairing every helper relies on.
    /// </summary>
    private static double[] EvaluateSimplex(SimplexPoint[] sim, Func<double[], double> objectiveFunction) {
      double[] evalResults = new double[sim.Length];
      for(int i = 0; i < sim.Length; i++) {
        evalResults[i] = objectiveFunction(sim[i].Coordinates);
      }

      return evalResults;
    }

    private static bool AtExtreme(double convergenceTolerance, VertexRanking simplexParams, double[] evalResults) {
      // Example: worst 1.0 and best 0.999 give diff 0.001 and relDiff = 0.002 / 1.999 ≈ 0.0010.
      // That converges for a tolerance of 0.002 but not for 0.001.
      double diff = Math.Abs(evalResults[simplexParams.WorstIndex] - evalResults[simplexParams.BestIndex]);
      double relDiff = (2.0 * diff) / (Math.Abs(evalResults[simplexParams.WorstIndex]) +
        Math.Abs(evalResults[simplexParams.BestIndex]) + Epsilon);

      return relDiff < convergenceTolerance;
    }

    /// <summary>
    /// Worst and second-worst are seeded from the first two entries, and best starts at 0 by
    /// default. Because best uses &lt;=, ties go to the highest index. A value above the current
    /// worst demotes the old worst to second-worst.
    /// </summary>
    private static VertexRanking FindBestWorstNextBestIndices(double[] evalResults) {
      VertexRanking simplexParams = new VertexRanking();
      // An empty initialParams leaves only one value here, so reading index 1 throws
      // IndexOutOfRangeException; at least one parameter is needed.
      if(evalResults[0] > evalResults[1]) {
        simplexParams.SetWorstIndex(0);
        simplexParams.SetSecondWorstIndex(1);
      } else {
        simplexParams.SetWorstIndex(1);
        simplexParams.SetSecondWorstIndex(0);
      }

      for(int i = 0; i < evalResults.Length; i++) {
        double idx = evalResults[i];
        if(idx <= evalResults[simplexParams.BestIndex]) {
          simplexParams.SetBestIndex(i);
        }
        if(idx > evalResults[simplexParams.WorstIndex]) {
          simplexParams.SetSecondWorstIndex(simplexParams.WorstIndex);
          simplexParams.SetWorstIndex(i);
        } else if(idx > evalResults[simplexParams.SecondWorstIndex] && i != simplexParams.WorstIndex) {
          simplexParams.SetSecondWorstIndex(i);
        }
      }
      return simplexParams;
    }

    /// <summary>
    /// Vertex 0 is the guess, and vertex i+1 shifts only coordinate i, because copy starts as
    /// zeros. Example with step 0 and guess [2, 0]: the vertices are [2, 0], [2.1, 0] and [2,
    /// 0.00025]. A nonzero step is added as it is to each coordinate.
    /// </summary>
    private static SimplexPoint[] CreateSimplex(double[] initialGuess, double selectedStep) {
      int count = initialGuess.Length;
      SimplexPoint[] returnValue = new SimplexPoint[count + 1];
      SimplexPoint first = new SimplexPoint(count);
      for(int j = 0; j < count; j++) {
        first.SetCoordinate(j, initialGuess[j]);
      }

      returnValue[0] = first;

      for(int i = 0; i < count; i++) {
        double initialGuessParam = initialGuess[i];
        SimplexPoint copy = new SimplexPoint(count);
        if(selectedStep != 0) {
          copy.SetCoordinate(i, selectedStep);
        } else {
          copy.SetCoordinate(i, initialGuessParam != 0 ? (initialGuessParam * 0.05) : 0.00025);
        }
        returnValue[i + 1] = first.Add(copy);
      }
      return returnValue;
    }

    /// <summary>
    /// Computes c + scale·(w - c), where c is the centroid of the non-worst vertices and w is the
    /// worst-slot vertex: -1 reflects, 2 expands, 0.5 contracts halfway. Only a value strictly
    /// below the worst slot's value replaces that vertex, but the new value is always returned.
    /// </summary>
    private static double Reflect(double scale, VertexRanking simplexParams, SimplexPoint[] sim, double[] evalResults,
      Func<double[], double> objectiveFunction) {
      SimplexPoint midCorner = FindCenter(sim, simplexParams);

      SimplexPoint newPoint = sim[simplexParams.WorstIndex].Subtract(midCorner).Scale(scale).Add(midCorner);

      double newEval = objectiveFunction(newPoint.Coordinates);

      if(newEval < evalResults[simplexParams.WorstIndex]) {
        sim[simplexParams.WorstIndex] = newPoint;
        evalResults[simplexParams.WorstIndex] = newEval;
      }
      return newEval;
    }

    private static void ContractTowardBestPoint(VertexRanking simplexParams, SimplexPoint[] sim, double[] evalResults,
      Func<double[], double> objectiveFunction) {
      SimplexPoint bestVertex = sim[simplexParams.BestIndex];
      // Massive 50% contraction in every direction, relative to the best vertex.
      for(int i = 0; i < sim.Length; i++) {
        if(i != simplexParams.BestIndex) {
          // Each other vertex moves to its midpoint with the best vertex. The best vertex is
          // neither moved nor re-evaluated.
          sim[i] = sim[i].Add(bestVertex).Scale(0.5);
          evalResults[i] = objectiveFunction(sim[i].Coordinates);
        }
      }
    }

    /// <summary>
    /// Averages the n vertices other than the worst; the sum starts as an n-dimensional zero point.
    /// </summary>
    private static SimplexPoint FindCenter(SimplexPoint[] sim, VertexRanking simplexParams) {
      int count = sim.Length;
      SimplexPoint sum = new SimplexPoint(count - 1);
      for(int i = 0; i < count; i++) {
        if(i != simplexParams.WorstIndex) {
          sum = sum.Add(sim[i]);
        }
      }
      return sum.Scale(1.0 / (count - 1));
    }

    /// <summary>
    /// A mutable holder for the three indices; all start at 0 until FindBestWorstNextBestIndices
    /// sets them.
    /// </summary>
    sealed class VertexRanking {
      private int worstIndex;
      private int secondWorstIndex;
      private int bestIndex;

      public int WorstIndex {
        get {
          return worstIndex;
        }
      }

      public void SetWorstIndex(int idx) {
        worstIndex = idx;
      }

      public int SecondWorstIndex {
        get {
          return secondWorstIndex;
        }
      }

      public void SetSecondWorstIndex(int idx) {
        secondWorstIndex = idx;
      }

      public int BestIndex {
        get {
          return bestIndex;
        }
      }

      public void SetBestIndex(int idx) {
        bestIndex = idx;
      }
    }

    /// <summary>
    /// A fixed-length coordinate vector. Add, Subtract and Scale return fresh points, so arithmetic
    /// never alters a vertex already in the simplex.
    /// </summary>
    sealed class SimplexPoint {
      private double[] parameters;
      private int size;

      public SimplexPoint(int len) {
        parameters = new double[len];
        SetSize(len);
      }

      public int Dimension {
        get {
          return size;
        }
      }

      private void SetSize(int size) {
        this.size = size;
      }

      /// <summary>
      /// Returns the internal array itself, so writing to it changes the point.
      /// </summary>
      public double[] Coordinates {
        get {
          return parameters;
        }
      }

      public double GetCoordinate(int index) {
        return parameters[index];
      }

      public void SetCoordinate(int index, double value) {
        parameters[index] = value;
      }

      public SimplexPoint Add(SimplexPoint other) {
        // Add and Subtract throw ArgumentException when the dimensions differ; Scale needs no such
        // check because it has one operand.
        if(other.Dimension != Dimension) {
          throw new ArgumentException("Vertex size mismatch.");
        }

        SimplexPoint returnValue = new SimplexPoint(other.Dimension);

        for(int i = 0; i < other.Dimension; i++) {
          returnValue.SetCoordinate(i, GetCoordinate(i) + other.GetCoordinate(i));
        }
        return returnValue;
      }

      public SimplexPoint Subtract(SimplexPoint other) {
        if(other.Dimension != Dimension) {
          throw new ArgumentException("Vertex size mismatch.");
        }
        SimplexPoint returnValue = new SimplexPoint(other.Dimension);
        for(int i = 0; i < other.Dimension; i++) {
          returnValue.SetCoordinate(i, GetCoordinate(i) - other.GetCoordinate(i));
        }
        return returnValue;
      }

      public SimplexPoint Scale(double constant) {
        SimplexPoint returnValue = new SimplexPoint(Dimension);
        for(int i = 0; i < Dimension; i++) {
          returnValue.SetCoordinate(i, GetCoordinate(i) * constant);
        }
        return returnValue;
      }

      /// <summary>
      /// Formats the values space-separated inside brackets, using double.ToString under the
      /// current culture.
      /// </summary>
      public override string ToString() {
        string[] ss = new string[parameters.Length];
        for(int i = 0; i < ss.Length; i++) {
          ss[i] = parameters[i].ToString();
        }
        return "[" + String.Join(" ", ss) + "]";
      }
    }
  }
}
