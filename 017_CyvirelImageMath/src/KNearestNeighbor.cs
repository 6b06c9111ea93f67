/*
 * Computes, for each stored point, the sum of Euclidean distances to its k nearest other points,
 * and the same sum for an outside query point measured against the set. Two reference points are
 * placed out from the centroid along eigenvector directions of the covariance, which gives every
 * point two distances. The shared list is sorted by the first of these distances. The search walks
 * outward from a point's place in that list and uses the triangle inequality on both references to
 * skip points that cannot be neighbors. The list, its current sort mode and the cached result are
 * built lazily on first use and shared by Distance and DistanceToTestPoint.
 */
namespace Cyvirel.ImageMath {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using FenteRia;

	public class KNearestNeighbor {
		/// <summary>
		/// Cached sums, one per stored point in the constructor's order; once filled they are not
		/// computed again.
		/// </summary>
		private double[]									m_distance;
		private double[][]									m_reference;
		private int											m_k;
		private int											m_dimension;
		private int											m_numReferences;
		private int											m_numPoints;
		private Range<int>									m_loopRange;
		private double[][]									m_testPoints;
		private double[]									m_centroid;
		private List<PointAndDistance>						m_testPointsWithDistancesToReferences;
		/// <summary>
		/// Records the list's current order so that _sortList can skip a sort that is already in
		/// place.
		/// </summary>
		private SortMode									m_sortBy;

		public KNearestNeighbor(double[][] points, int k) {
			m_testPoints							= points;
			m_numPoints								= points.Length;
			m_dimension								= (m_numPoints == 0) ? 0 : points[0].Length;
			m_k										= k;
			// The first reference decides the list order and the outward walk, and the second adds
			// an extra pruning test.
			m_numReferences							= 2;
			m_loopRange								= new Range<int>(0, m_numPoints - 1);
			m_reference								= null;
			m_testPointsWithDistancesToReferences	= null;
			}

		public double[] Distance {
			get {
				if (m_distance == null) {
					_calculateAllDistances(false);
					}
				// A copy is handed out so that callers cannot change the cached values.
				return m_distance.Clone() as double[];
				}
			}

		/// <summary>
		/// Returns the sum of distances from p to its k nearest stored points. It returns
		/// double.MaxValue if fewer than k stored points pass the pruning tests.
		/// </summary>
		public double DistanceToTestPoint(double[] p) {
			if (m_testPointsWithDistancesToReferences == null) {
				m_testPointsWithDistancesToReferences = _createInitialList();
				}
			_sortList(SortMode.DistanceToFirstRef);

			PointAndDistance testPoint				= _getPointAndDistance(p);
			int index								= 0;
			double distanceToFirstRef				= testPoint.DistancesToReferences[0];
			// Stops at the first entry whose first-reference distance is not smaller than p's, or
			// at the last entry. For example, with sorted values 1, 4, 9 and p at 5, the search
			// starts at index 2.
			while (m_testPointsWithDistancesToReferences[index].DistancesToReferences[0] < distanceToFirstRef && index < m_loopRange.Max) {
				++index;
				}
			// The start entry is checked here because the outward walk skips atIndex. For a stored
			// point, skipping atIndex is what keeps the point from counting itself.
			_analyzeNextPoint(m_testPointsWithDistancesToReferences[index], testPoint);
			_calculateKNearestNeighbors(testPoint, index, false);
			return testPoint.KDistanceSum;
		}

		private void _calculateAllDistances(bool clearPriorNeighbors) {
			if (m_testPointsWithDistancesToReferences == null) {
				m_testPointsWithDistancesToReferences = _createInitialList();
				}
			_calculateKNearestNeighbors(clearPriorNeighbors);
			// Restores input order so that the result array lines up with the points given to the
			// constructor.
			_sortList(SortMode.Index);

			m_distance								= m_testPointsWithDistancesToReferences.Select(_p => _p.KDistanceSum).ToArray();
			}

		private PointAndDistance _getPointAndDistance(double[] p) {
			double[] distances = new double[m_numReferences];
			for (int i = 0; i < m_numReferences; ++i) {
				distances[i] = _distance(p, m_reference[i]);
				}
			// An index of -1 marks a point that is not part of the stored set.
			return new PointAndDistance(p, distances, m_k, -1);
			}

		private List<PointAndDistance> _createInitialList() {
			m_centroid = _centroid();
			m_reference = _principalComponentsTimes();

			double[][] distancesToReferences		= new double[m_numReferences][];
			for (int i = 0; i < m_numReferences; ++i) {
				distancesToReferences[i]			= _distancesToTestPoint(m_reference[i]);
				}

			var initialList							= new List<PointAndDistance>();
			for (int testPointIndex = 0; testPointIndex < m_numPoints; testPointIndex++) {
				double[] distances					= distancesToReferences.Select(_d => _d[testPointIndex]).ToArray();
				initialList.Add(new PointAndDistance(m_testPoints[testPointIndex], distances, m_k, testPointIndex));
				}

			// Marks the order as unknown so that the next real sort request is carried out.
			m_sortBy								= SortMode.Unknown;

			return initialList;
			}

		private void _sortList(SortMode sortBy) {
			if (m_sortBy!= sortBy) {
				switch (sortBy) {
					case SortMode.DistanceToFirstRef:
						m_testPointsWithDistancesToReferences.Sort(_compareUsingDistanceToFirstRef);
						break;
					case SortMode.Index:
						m_testPointsWithDistancesToReferences.Sort(_compareUsingIndex);
						break;
					// Unknown is never applied as an order, so the list is left unchanged.
					case SortMode.Unknown:
						return;
					default:
						throw new ArgumentOutOfRangeException($"SortBy {(int)sortBy}");
					}
				m_sortBy							= sortBy;
				}
			}

		private double[] _centroid() {
			var sum										= new double[m_dimension];

			Algebra.VectorSum(ref sum, m_testPoints);
			// Dividing each coordinate total by the point count gives the mean. For example,
			// totals (6, 9) over 3 points give (2, 3).
			return sum.Select(_average).ToArray();
			}

		/// <summary>
		/// Each reference point is the centroid plus half of sqrtEigenValues[i] along eigenvector
		/// column i. For example, centroid (0,0), value 4 and column (1,0) give (2,0).
		/// </summary>
		private double[][] _principalComponentsTimes() {
			double[,] covariance						= null;
			Algebra.Covariance(ref covariance, m_testPoints);
			double[,] eigenVectors						= null;
			double[] sqrtEigenValues					= null;
			Algebra.EigenStatesAndValues(ref eigenVectors, ref sqrtEigenValues, covariance);

			double[][] principalComponents				= new double[m_numReferences][];
			for (int i = 0; i < m_numReferences; ++i) {
				var point							= new double[m_dimension];
				double numStdDev					= 0.5;
				double eigenValue					= sqrtEigenValues[i];
				for (int j = 0; j < m_dimension; ++j) {
					point[j]							= m_centroid[j] + (numStdDev * eigenValue) * eigenVectors[j, i];
					}
				principalComponents[i]				= point;
				}
			return principalComponents;
			}

		private void _calculateKNearestNeighbors(bool clearPriorNeighbors) {
			_sortList(SortMode.DistanceToFirstRef);

			// Each point is searched from its own place in the sorted list, so its neighbors can
			// come from either side.
			for (int iPass = 0; iPass < m_testPointsWithDistancesToReferences.Count; ++iPass) {
				var point							= m_testPointsWithDistancesToReferences[iPass];
				_calculateKNearestNeighbors(point, iPass, clearPriorNeighbors);
				}
			}

		/// <summary>
		/// Walks down and up from atIndex together and stops each direction at a list end or when
		/// _validIndex fails. The list is sorted by first-reference distance, so once one entry in
		/// a direction is too far, every entry beyond it is too.
		/// </summary>
		private void _calculateKNearestNeighbors(PointAndDistance point, int atIndex, bool clearPriorNeighbors) {
			bool stillLookingDown, stillLookingUp;
			int nextIndexDown, nextIndexUp;

			int iMaxIndex							= m_numPoints - 1;
			nextIndexDown							= atIndex;
			nextIndexUp								= atIndex;

			if (clearPriorNeighbors) {
				point.ReplaceNeighbor(0);
				}

			stillLookingDown						= atIndex > 0;
			stillLookingUp							= atIndex < iMaxIndex;

			while (stillLookingDown || stillLookingUp) {
				// The result is stored so that a direction that has stopped stays stopped.
				if ((stillLookingDown = stillLookingDown && _validIndex(--nextIndexDown, point))) {
					_analyzeNextPoint(m_testPointsWithDistancesToReferences[nextIndexDown], point);
					}
				if ((stillLookingUp = stillLookingUp && _validIndex(++nextIndexUp, point))) {
					_analyzeNextPoint(m_testPointsWithDistancesToReferences[nextIndexUp], point);
					}
				}
			}

		private void _analyzeNextPoint(PointAndDistance point, PointAndDistance basePoint) {
			// By the triangle inequality, the gap between two points' distances to one reference
			// never exceeds their true distance. A gap at least as large as the current k-th
			// neighbor distance therefore rules the point out before the full distance is
			// computed.
			if (Math.Abs(point.DistancesToReferences[1] - basePoint.DistancesToReferences[1]) < basePoint.NeighborDistances.Last()) {
				double sumOfSquaredDistance			= 0;
				for (int i = 0; i < m_dimension; i++) {
					sumOfSquaredDistance			+= Math.Pow(point.Position[i] - basePoint.Position[i], 2);
					}
				double distanceFromBasePoint		= Math.Sqrt(sumOfSquaredDistance);
				if (distanceFromBasePoint < basePoint.NeighborDistances.Last()) {
					basePoint.ReplaceNeighbor(distanceFromBasePoint);
					}
				}
			}

		private bool _validIndex(int i, PointAndDistance center) {
			if (!m_loopRange.Contains(i)) {
				return false;
				}
			else {
				// Applies the same triangle-inequality bound to the first reference. Because the
				// list is sorted, this ends the walk in that direction.
				return Math.Abs(m_testPointsWithDistancesToReferences[i].DistancesToReferences[0] - center.DistancesToReferences[0]) < center.NeighborDistances.Last();
				}
			}

		private int _compareUsingDistanceToFirstRef(PointAndDistance p1, PointAndDistance p2) {
			if (p1.DistancesToReferences[0] < p2.DistancesToReferences[0]) {
				return -1;
				}
			else if (p1.DistancesToReferences[0] > p2.DistancesToReferences[0]) {
				return 1;
				}
			else {
				return 0;
				}
			}

		private int _compareUsingIndex(PointAndDistance p1, PointAndDistance p2) {
			// A plain subtraction is enough because the indices are small and never negative.
			return p1.PointIndex - p2.PointIndex;
			}

		private double[] _distancesToTestPoint(double[] p) {
			var distance							= new double[m_numPoints];
			for (int i = 0; i < m_numPoints; ++i) {
				distance[i]							= _distance(p, m_testPoints[i]);
				}
			return distance;
			}

		private double _distance(double[] p1, double[] p2) {
			double runningTotal						= 0;

			for (int iDimension = 0; iDimension < m_dimension; ++iDimension) {
				runningTotal						+= Math.Pow(p1[iDimension] - p2[iDimension], 2);
				}

			return Math.Sqrt(runningTotal);
			}

		private double _average(double d) {
			return d / m_numPoints;
			}

		private enum SortMode {
			DistanceToFirstRef	= 2,
			Index				= 1,
			Unknown				= 0
			}

		internal class PointAndDistance {
			private double[]					m_distanceToReferences;
			private double[]					m_position;
			private int							m_pointIndex;
			private double[]					m_neighborDistance;
			private double						m_kDistanceSum;
			private int							m_k;

			/// <summary>
			/// Every slot starts at double.MaxValue, which marks it as empty. KDistanceSum stays at
			/// double.MaxValue until all k slots hold real distances.
			/// </summary>
			internal PointAndDistance(double[] p, double[] distanceToReferences, int k, int pointIndex) {
				m_distanceToReferences			= distanceToReferences;
				m_position						= p;
				m_pointIndex					= pointIndex;
				m_k								= k;

				m_neighborDistance				= new double[k];
				ArrayUtil.AssignAll(NeighborDistances, double.MaxValue);
				m_kDistanceSum					= double.MaxValue;
				}

			internal double[] DistancesToReferences {
				get { return m_distanceToReferences; }
				}

			internal double[] Position {
				get { return m_position; }
				}

			internal int PointIndex {
				get { return m_pointIndex; }
				}

			internal double[] NeighborDistances {
				get { return m_neighborDistance; }
				}

			internal double KDistanceSum {
				get { return m_kDistanceSum; }
				}

			internal int K {
				get { return m_k; }
				}

			/// <summary>
			/// Inserts newDistance before the first slot holding a larger value, which keeps the
			/// slots in ascending order. A distance that is not smaller than any slot is dropped.
			/// </summary>
			internal void ReplaceNeighbor(double newDistance) {
				for (int i = 0; i < K; ++i) {
					if (newDistance < NeighborDistances[i]) {
						_replaceNeighbor(i, newDistance);
						break;
						}
					}
				}

			/// <summary>
			/// For example, with k=2 and slots [Max, Max], inserting 3 gives [3, Max] and the sum
			/// stays Max. Inserting 5 gives [3, 5] and sum 8. Inserting 1 gives [1, 3] and sum
			/// 8+(1-5)=4.
			/// </summary>
			private void _replaceNeighbor(int atIndex, double newDistance) {
				double previousDistance			= m_neighborDistance.Last();

				for (int i = m_k - 1; i > atIndex; --i) {
					m_neighborDistance[i]		= m_neighborDistance[i - 1];
					}
				m_neighborDistance[atIndex]	 	= newDistance;

				// Once every slot is full, the sum is updated by the inserted value minus the
				// value pushed off the end, rather than summed again.
				if (previousDistance != double.MaxValue) {
					m_kDistanceSum				= m_kDistanceSum + (newDistance - previousDistance);
					}
				else if (m_neighborDistance.Last() != double.MaxValue) {
					m_kDistanceSum				= m_neighborDistance.Sum();
					}
				}
			}
		}
	}
