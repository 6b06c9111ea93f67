using System;
using System.Linq;
using FenteRia;

namespace Cyvirel.ImageMath {
	///<summary>
	///Provides k-Means clustering of feature space.
	///Initial seeding is required, and the correct number of clusters must
	///be specified.
	///Mahalonobis distance is used to measure the distance of feature vectors
	///from the cluster centers.  Appropriate covariance updating is done
	///compute this distance as the clusters change.
	///</summary>
	public partial class KMeansClustering {

		// constructor

		///<summary>
		///Allocates space for the number of feature dimensions and number
		///of clusters.
		///</summary>
		public KMeansClustering(int numDims, int numClusters, int randomSeed) {
			// Each instance uses its own generator, so a fixed seed reproduces both the random
			// starting centres and the random first pick for widely spaced seeds.
			randomizer = new Random(randomSeed);
			numberOfFeatures = numDims;

			numberOfClusters = numClusters;
		}

		#region Properties
		/// <value>
		/// The maximum number of iterations to carry out before aborting the
		/// clustering process.  The algorithm will terminate itself if the
		/// cluster means do not change after an iteration.  If that never
		/// occurs, the algorithm will continue until it hits this number of 
		/// iterations.  The default is 500.
		/// </value>
		public int MaxIterations {
			get { return maxIterations; }
			set { maxIterations = value; }
		}

		/// <value>
		/// If true, an exception will be thrown if the process fails to
		/// converge.
		/// </value>
		public bool ThrowIfNotCompleted {
			get { return throwIfNotCompleted; }
			set { throwIfNotCompleted = value; }
		}

		#endregion

		#region Non-public constants

		/// <value>
		/// The random seed given to the intermediate clusterers used when
		/// choosing widely spaced seeds.
		/// </value>
		private readonly int convergenceThreshold = 2541;

		#endregion

		#region Non-public Variables

		/// <value>
		/// The number of features for each input vector in a data set.  All
		/// data sets used by an instance of <see cref="KMeansClustering"/>
		/// must use vectors of this length.
		/// </value>
		private readonly int numberOfFeatures;

		/// <value>
		/// The number of clusters expected.  The number of clusters will
		/// not change during processing.
		/// </value>
		private readonly int numberOfClusters;

		/// <value>
		/// The random number generator used.
		/// </value>
		private Random randomizer;

		private int maxIterations = 500;
		private bool throwIfNotCompleted = false;

		/// <value>
		/// The current clusters.
		/// </value>
		private KMeansCluster[] queryclusters;
		#endregion

		#region Non-public classes

		///<summary>
		///<para>The class parametrizes the handling of distances for find
		///minimum distance feature vector membership.
		///</para>
		///<para>
		///The Mahalanobis/Euclidean methods are implemented through simple
		///extensions of the Euclidean distance function norm(x-y)^2 = <x-y,x-y>.
		///</para>
		///</summary>
		protected enum DistanceType {
			dt_mahalanobis, dt_euclidean
		}

		///<summary>
		///This class is used to parametrize updates of the covariance
		///matrices used in the Mahalanobis computation.
		///</summary>
		protected class KMeansCluster {

			/// <value>
			/// This is the vector of means, which is the cluster center, in
			/// feature space
			/// </value>
			public double[] MeanVector {
				get { return meanvec; }
				set { meanvec = value; }
			}
			/// <value>
			/// This is an n x n matrix where n is the number of dimensions of
			/// feature space.  It holds the inverse of the covariance matrix
			/// for each cluster.  Since the covariance matrix is a positive,
			/// this is known as a precision matrix.
			///</value>
			public double[,] InverseCovarianceMatrix {
				get { return invcovmatrix; }
				// The setter stores the pseudo-inverse of the matrix it is given, so callers pass
				// a covariance matrix and reading the property back returns its precision matrix.
				set {
					double[,] J = null;
					Algebra.PInvert(ref J, value);
					invcovmatrix = J;
				}
			}
			public KMeansCluster(int numFeatures) {
				MeanVector = new double[numFeatures];
				invcovmatrix = new double[numFeatures, numFeatures];
				// Starting from the identity makes the Mahalanobis distance equal the squared
				// Euclidean distance until a covariance is set.
				invcovmatrix.MakeDiagonal((double)1);
			}
			private double[,] invcovmatrix;
			private double[] meanvec;
		}

		#endregion

		#region Supervised clustering methods

		/// <summary>
		/// This method performs k-means clustering on inputs starting from
		/// initial seeds.  Leaves the resulting clusters in 
		/// <code>queryclusters</code> and returns the mean vectors of those
		/// clusters.
		/// </summary>
		/// <param name="inputs">Set of data vectors to cluster.</param>
		/// <param name="seeds">Initial cluster means to start algorithm.</param>
		/// <remarks>
		/// This is useful for using predetermined clusters, or unsupervised
		/// clusters from another algorithm, and potentially improving them
		/// using this simple algorithm.
		/// </remarks>
		public double[][] TrainFromSeeds(double[][] inputs, double[][] seeds) {
			MakeClustersFromSeeds(seeds);
			return KMeans(inputs);
		}

		/// <summary>
		/// This method performs k-means clustering on inputs starting from
		/// initial random seeds.  Leaves the resulting clusters in 
		/// <code>queryclusters</code> and returns the mean vectors of those
		/// clusters.
		/// </summary>
		/// <param name="inputs">Set of data vectors to cluster.</param>
		/// <param name="initMin">Each vector is initialized with each feature
		/// value at least this value.</param>
		/// <param name="initMax">Each vector is initialized with each feature
		/// less than this value.</param>
		public double[][] TrainFromRandomSeeds(double[][] inputs, double initMin, double initMax) {
			MakeClustersFromRandomSeeds(initMin, initMax);
			return KMeans(inputs);
		}

		/// <summary>
		/// This method performs k-means clustering on inputs starting from
		/// initial seeds that have been chosen to be widely spaced.
		/// Leaves the resulting clusters in <code>queryclusters</code> and
		/// returns the mean vectors of those clusters.
		/// </summary>
		/// <param name="inputs">Set of data vectors to cluster.</param>
		public double[][] TrainFromWidelySpacedSeeds(double[][] inputs) {
			int numInputs = inputs.Length;
			if (numInputs < numberOfClusters)
				throw new ArgumentException("The number of query inputs is less than the requested number of clusters.");
			// Growth starts from one randomly chosen input, and each stage adds the input lying
			// farthest from the current means before clustering again, so the loop runs once for
			// each requested cluster.
			int i0 = randomizer.Next(numInputs);
			double[][] seeds = new [] { inputs[i0] };
			for (int j = 0; j < numberOfClusters; ++j) {
				int clusterCount = j + 1;
				// A stage clusterer is built for each size from 1 up to numberOfClusters; only the
				// last one's clusters are kept, through SetClustersFrom.
				var currentClusters = new KMeansClustering(numberOfFeatures, clusterCount, convergenceThreshold);
				currentClusters.MakeClustersFromSeeds(seeds);
				currentClusters.MaxIterations = maxIterations;
				currentClusters.ThrowIfNotCompleted = throwIfNotCompleted;
				var means = currentClusters.KMeans(inputs);
				if (clusterCount < numberOfClusters)
					seeds = currentClusters.Discriminate_Jankowski_Qasem(inputs);
				else {
					SetClustersFrom(currentClusters);
					return means;
				}
			}
			throw new Exception("Algorithm error.");
		}
		#endregion

		#region Cluster initialization

		// method to make clusters with initial seeds
		private void MakeClustersFromSeeds(double[][] seeds) {
			if (seeds.Length != numberOfClusters)
				throw new ArgumentException("Seeds length not equal to number of clusters");
			queryclusters = new KMeansCluster[numberOfClusters];
			for (int j = 0; j < numberOfClusters; ++j) {
				queryclusters[j] = new KMeansCluster(numberOfFeatures);
				// The seed array is used directly as the mean vector, not copied.
				queryclusters[j].MeanVector = seeds[j];
			}
		}

		// method to make clusters with random seeds
		private void MakeClustersFromRandomSeeds(double initMin, double initMax) {
			queryclusters = new KMeansCluster[numberOfClusters];
			for (int j = 0; j < numberOfClusters; ++j) {
				queryclusters[j] = new KMeansCluster(numberOfFeatures);
				for (int feature = 0; feature < numberOfFeatures; ++feature) {
					// Each feature is drawn uniformly from [initMin, initMax).
					queryclusters[j].MeanVector[feature] =
					  (initMax - initMin) * randomizer.NextDouble() + initMin;
				}
			}
		}

		// method to get clusters from another clusterer.
		private void SetClustersFrom(KMeansClustering clusterer) {
			// The clusters are shared with the other clusterer, not copied.
			this.queryclusters = clusterer.queryclusters;
		}
		#endregion

		#region Seed discrimination

		// method to discriminate new cluster seeds using Qasem's method
		private double[][] Discriminate_Jankowski_Qasem(double[][] inputs) {
			int Ncluster = queryclusters.Length;
			// The result holds one more mean than there are current clusters, with the new seed
			// last.
			double[][] means = new double[Ncluster+1][];
			for (int j=0; j < Ncluster; ++j)
				means[j] = queryclusters[j].MeanVector;
			means[Ncluster] = FindBestSeed(inputs);
			return means;
		}

		// Searches the data for the one that maximizes the minimum
		// mahalanobis distance to the set of current cluster means.
		private double[] FindBestSeed(double[][] inputs) {
			int numInputs = inputs.Length;
			int numClusters = queryclusters.Length;
			// Starting below every possible distance ensures that some input is always chosen,
			// even when all the distances are zero.
			double maxDist = double.MinValue;
			int kmax = 0;
			for (int i = 0; i < numInputs; ++i) {
				double minDist = double.MaxValue;
				for (int j = 0; j < numClusters; ++j) {
					minDist = Math.Min(minDist,
						ComputeDistance(queryclusters[j], inputs[i],
							DistanceType.dt_mahalanobis));
				}
				if (minDist > maxDist) {
					kmax = i;
					maxDist = minDist;
				}
			}
			return inputs[kmax];
		}

		#endregion

		#region KMEANS Algorithm
		private double[][] KMeans(double[][] inputs) {
			int[] matches = null;
			try {
				matches = new int[inputs.Length];
				int iter = 0;
				bool reorganize;
				do {
					// Euclidean refinement runs first to settle the means before the
					// covariance-weighted phase relies on them.
					bool equal1 = AssignToClustersByNearestCluster(inputs, matches, DistanceType.dt_euclidean);
					bool equal2 = UpdateClustersUsingEuclidean(inputs, matches);
					reorganize = equal1 | equal2;
					// An ArithmeticException is caught below and passed on to the caller when
					// throwIfNotCompleted is set, so hitting the limit without converging
					// surfaces an error.
					if (++iter == maxIterations && reorganize && throwIfNotCompleted)
						throw new ArithmeticException("K-means multi-criterion optimization did not converge in " + maxIterations.ToString() + " iterations.");
				} while (reorganize && iter < MaxIterations);

				iter = 0;
				do {
					bool equal1 = AssignToClustersByNearestCluster(inputs, matches, DistanceType.dt_mahalanobis);
					bool equal2 = UpdateClustersUsingMahalanobis(inputs, matches);
					reorganize = equal1 | equal2;
					if (++iter == maxIterations && reorganize && throwIfNotCompleted)
						throw new ArithmeticException("K-means multi-criterion optimization did not converge in " + maxIterations.ToString() + " iterations.");
				} while ((reorganize) & iter < maxIterations);
			}
			catch (ArithmeticException) {
				if (throwIfNotCompleted)
					throw;
			}

			return queryclusters.Select(k => k.MeanVector).ToArray();
		}

		private bool AssignToClustersByNearestCluster(
						double[][] inputs,
						int[] matches,
						DistanceType disttype) {
			bool reorganize = false;
			int assigncluster = 0;
			for (int i = 0; i < inputs.Length; ++i) {
				// This first pass always assigns by Mahalanobis distance through TestUnknown,
				// whatever distance type was passed; the type only affects the next loop.
				assigncluster = TestUnknown(inputs[i]);
				if (matches[i] != assigncluster)
					reorganize = true;
				matches[i] = assigncluster;
			}

			// Each cluster then claims the single input nearest to it, so no cluster that has a
			// nearest input is left empty. Claims made here are not counted toward reorganize.
			for (int j = 0; j < queryclusters.Length; ++j) {
				double lowDist = double.MaxValue;
				int botIdx = 0;
				for (int i = 0; i < inputs.Length; ++i) {
					double d = ComputeDistance(queryclusters[j], inputs[i], disttype);
					if (d < lowDist) {
						lowDist = d;
						botIdx = i;
					}
				}
				matches[botIdx] = j;
			}
			return reorganize;
		}

		public int TestUnknown(double[] toTest) {
			return FindMinDistInClusters(toTest, DistanceType.dt_mahalanobis);
		}

		private int FindMinDistInClusters(double[] input, DistanceType disttype) {
			int minIndex = 0;
			double minDist = double.MaxValue;
			for (int j = 0; j < queryclusters.Length; ++j) {
				double d = ComputeDistance(queryclusters[j], input, disttype);
				if (d < minDist) {
					minDist = d;
					minIndex = j;
				}
			}
			return minIndex;
		}

		private bool UpdateClustersUsingMahalanobis(double[][] inputs, int[] matches) {
			bool changed = false;
			for (int cluster = 0; cluster < queryclusters.Length;
			  ++cluster) {
				double[][] clusterVects = InputsInCluster(inputs, matches, cluster);

				double[] newMeanVec = ComputeMeanVector(clusterVects);
				double[,] newCovarMat = ComputeCovarianceMatrix(clusterVects, 4);
				if (!newMeanVec.SequenceEqual(queryclusters[cluster].MeanVector))
					changed = true;
				queryclusters[cluster].MeanVector = newMeanVec;
				try {
					queryclusters[cluster].InverseCovarianceMatrix = newCovarMat;
				}
				catch (Exception) {
					throw new ArithmeticException("Covariance Matrix inversion failed");
				}
			} // end for   
			return changed;
		}

		private double[][] InputsInCluster(double[][] inputs, int[] matches, int cluster) {
			int numMatches = matches.Count((m) => m == cluster);
			// An empty cluster gets a single zero vector, so its mean moves to the origin instead
			// of being divided by zero.
			var result = new double[Math.Max(1, numMatches)][];

			if (numMatches == 0) {
				result[0] = new double[numberOfFeatures];
				return result;
			}
			int j = 0;
			for (int i = 0; i < matches.Length; ++i)
				if (cluster == matches[i]) {
					result[j++] = inputs[i];
					if (j == numMatches)
						return result;
				}
			throw new Exception("Match not found for cluster " + cluster);
		}

		private double[,] ComputeCovarianceMatrix(double[][] vectors, int minvectforreg) {
			var result = new double[numberOfFeatures, numberOfFeatures];
			// With fewer than minvectforreg members, the covariance falls back to the identity;
			// with the value of 4 passed in, a cluster of 3 members uses plain Euclidean
			// weighting.
			if (vectors.Length < minvectforreg)
				result.MakeDiagonal(1);
			else
				Algebra.Covariance(ref result, vectors);
			return result;
		}

		private bool UpdateClustersUsingEuclidean(double[][] inputs, int[] matches) {
			bool changed = false;
			for (int j = 0; j < queryclusters.Length;
			  ++j) {
				double[][] clusterVects = InputsInCluster(inputs, matches, j);

				double[] newMeanVec = ComputeMeanVector(clusterVects);
				// Convergence is detected by exact floating-point equality of the means.
				if (!newMeanVec.SequenceEqual(queryclusters[j].MeanVector))
					changed = true;
				queryclusters[j].MeanVector = newMeanVec;
			}
			return changed;
		}

		private double[] ComputeMeanVector(double[][] vectors) {
			double[] newMeanVec = new double[numberOfFeatures];

			int numvecs = vectors.Length;
			if (numvecs > 0) {
				Algebra.VectorSum(ref newMeanVec, vectors);
				newMeanVec.Transform<double>((n) => (n / numvecs));
			}

			return newMeanVec;
		}

		private double ComputeDistance(KMeansCluster kmc,
		  double[] input, DistanceType disttype) {
			double[] diff = Subtract(input, kmc.MeanVector);
			switch (disttype) {
				case DistanceType.dt_euclidean:
					return Algebra.DotProduct(diff, diff);
				case DistanceType.dt_mahalanobis:
					double[] temp = null;
					// Computes diff transposed times the precision matrix times diff, the squared
					// Mahalanobis distance; with the identity matrix this equals the Euclidean
					// case.
					Algebra.MatrixVectorMultiply(ref temp, kmc.InverseCovarianceMatrix, diff);
					return Algebra.DotProduct(diff, temp);
				default:
					throw new ArgumentException("Undefined distance method");
			}
		}

		#endregion
	}
}
