using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using FenteRia;
using Mango.Data;
using System.Diagnostics;

namespace Scanner.Data
{
	/// <summary>
	/// This class implements the FocusInfoMakerBase class using Acapella and
	/// AutofocusBase as the underlying machinery. Acapella picks each next
	/// focus point, which is then measured, until it has enough readings.
	/// </summary>
	public class AcapellaFocusInfoMaker : FocusInfoMakerBase
	{
		#region Class variables
		public const int BIN_TO_SIZE = 300;
		private string m_focusScriptPath;
		private Acapella.AcapellaEngine m_acapellaEngine;
		#endregion
		
		#region Class properties
		private string Focus_ScriptPath
		{
			get
			{
				// Built lazily on first use so that a test-set path is not overwritten.
				if(string.IsNullOrEmpty(m_focusScriptPath))
					m_focusScriptPath = Path.Combine(DataUtilitiesBase.AcapellaScriptFolder, FocusInfoMakerResources.AcapellaGeneratedFocusScript);
				return m_focusScriptPath;
			}
		}
		#endregion

		#region Class methods
		public AcapellaFocusInfoMaker(MonoImageWithExtent<byte> mask, double maxGridLengthMicrons, double maxPredictorErrorMicrons,
			bool useCurvature, int maxMeasurements, AutoFocusBase.ITabulateSharpnesses sharpnessTaker, FocusInfo focusInfo,
			EImagingMode mode, int checkOutlierIndex, double outlierDistanceMicrons, bool promoteIslands)
			: base(mask, maxGridLengthMicrons, maxPredictorErrorMicrons, useCurvature, maxMeasurements, sharpnessTaker,
				focusInfo, mode, checkOutlierIndex, outlierDistanceMicrons, BIN_TO_SIZE, promoteIslands,
				"Acapella Focus", "Finding focus...")
		{
		}

        /// <summary>
        /// Takes in the specific Acapella engine object that we want to run all 
        /// script operations on, since re-using engine objects caused some odd
        /// problems. Also sets the folder for the location of where the focus
        /// table should be stored.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="toFolder"></param>
        public void SetupForProcessing(Acapella.AcapellaEngine engine, string toFolder)
        {
            m_acapellaEngine = engine;
            m_folder = toFolder;
        }

		/// <summary>
		/// Runs the focus script repeatedly, measuring each point it asks for, until the script
		/// stops, the regions run out or the measurement limit is reached; it throws if no good
		/// reading was found.
		/// </summary>
		protected override MonoImageWithExtent<short> GetFocusMap()
		{
			Log.TraceDebug(TaskUtilities.TaskBreakLine);
			Log.TraceInformation(FocusInfoMakerResources.MessageRunningAcapella);
			FireStatusDetailsEvent(FocusInfoMakerResources.MessageRunningAcapella);

			int foundPointCount = 0;
			int measurementCount = 0;

			using (var container = new Acapella.AcapellaContainer())
			using (Acapella.AcapellaScript acScript = new Acapella.AcapellaScript())
			{
				container.SetScalar(m_maxGridLengthMicrons, FocusInfoMakerResources.MaxGridLengthMicrons);
				container.SetScalar(m_maxPredictorErrorMicrons, FocusInfoMakerResources.MaxPredictorErrorMicrons);
				container.SetScalar(m_useCurvature, FocusInfoMakerResources.UseCurvature);
				container.SetScalar(m_checkOutlierIndex, FocusInfoMakerResources.CheckOutlierIndex);
				container.SetScalar(m_outlierDistanceMicrons, FocusInfoMakerResources.OutlierDistanceMicrons);

				string xmlString = new AcapellaRectangle(m_mask.Extent).ToXml();
				container.SetScalar(xmlString, FocusInfoMakerResources.FocusingRectangle);

				// Pass on the sampling grid to acapella    
				container.SetArray(m_regionHelper.SampleMap, FocusInfoMakerResources.SamplingMap);

				m_acapellaEngine.ParseScript(acScript, Focus_ScriptPath);

				var foundPoints = new Dictionary<PointD_3D, AutoFocusBase.FocusReading>();
				bool continuing = true;
				while (continuing)
				{
					CancelIfRequested();
					if(!m_regionHelper.RegionsRemain)
					{
						// Writes the focus table and throws when there are no good readings;
						// otherwise it clears the continue flag and the script decides on the next
						// run.
						HandleOutOfRegions(foundPoints, foundPointCount, 1);
						StopAutoFocus(container);
					}
					//halting condition
					//Note - since acapella signals that it wants more data than currently reported, 
					//       we have to run one more iteration of it to see that it says it wants
					//       more bad data
					else if(measurementCount++==m_maxMeasurementCount)
					{
						Log.TraceInformation(FocusInfoMakerResources.MessageAbortingAfterMaxFocusPoints, m_maxMeasurementCount);
						if(foundPointCount<1)
							throw new ScanFocusFindingFailedException(FocusInfoMakerResources.MessageNoValidFocusPositionsFound);

						StopAutoFocus(container);
					}

					// run acapella to find the next focus point
                    m_acapellaEngine.RunScript(acScript, container);
					continuing = container.GetBoolean(FocusInfoMakerResources.AcapellaContinuingComputingFocus);

					// Once the script stops, progress is pinned to the maximum so the bar always
					// completes, even when fewer measurements were taken.
					int pointCount = continuing ? Math.Min(measurementCount, m_maxMeasurementCount) : m_maxMeasurementCount;
					FireProgressEvent(this, GetScaledProgressEventArgs(pointCount, m_maxMeasurementCount));

					if (continuing)
					{
						var acPoint = new AcapellaPoint(container.GetString(FocusInfoMakerResources.AcapellaNextPoint));
						// Fix edge cases due to roundoff
                        PointD_3D point = acPoint.Point;
                        // Clamps the script's point into the mask extent, because rounding in the
                        // XML round trip can push it just outside.
                        point = new PointD_3D(point.XY.FitWithin(m_mask.Extent), point.Z);

						m_autoFocuser.SetupForProcessing(point.XY, m_mode);
						
						m_autoFocuser.Process(m_cancelToken);
						AutoFocusBase.FocusReading reading = m_autoFocuser.Reading;
						// Keyed by the clamped point, so a repeated point overwrites its earlier
						// reading instead of adding a second one.
						foundPoints[point] = reading;
						
                        // Sharpness reading valid?
						bool isReadingValid = reading.SharpnessIsValid;

						// Draw the reading into the sample map and send the updated map to 
                        // acapella so that it knows the current stats.
						var rectPt = m_mask.MapToPixel(point.XY).FitWithin(
							m_mask.Image.Rectangle());
						// A null map means there is nothing new to send, so the script keeps its
						// last mask.
						byte[,] sampleMapImg = m_regionHelper.RecordReading(rectPt, isReadingValid);
						if (sampleMapImg != null)
						{
							SetMaskImage(container, sampleMapImg);
						}

						if (isReadingValid)
						{
							// Add this data to the foundPoints list.
							foundPointCount++;
							container.SetScalar(reading.ToXML(), FocusInfoMakerResources.NextPointInfo);
							FireStatusDetailsEvent(string.Format(FocusInfoMakerResources.MessageFocusPointGoodReading, measurementCount));
						}
						else
						{
							// A failed reading goes to the script as a bad reading at the same XY,
							// so the script still advances past this point.
							AutoFocusBase.FocusReading badReading = AutoFocusBase.FocusReading.BadReading(point.XY);
							container.SetScalar(badReading.ToXML(), FocusInfoMakerResources.NextPointInfo);
							FireStatusDetailsEvent(string.Format(FocusInfoMakerResources.MessageFocusPointNoReading, measurementCount));
						}
					}
					else
					{
						if(foundPointCount<1)
							throw new ScanFocusFindingFailedException(FocusInfoMakerResources.ExceptionNoValidFocusPositionsFound);

						Log.TraceInformation(FocusInfoMakerResources.MessageScanFocusFindingComplete);
					}
				}

				//Fit a plane to the found points
				AutoFocusBase.FocusReading[] foundArray = foundPoints.Values.Where(r => r.SharpnessIsValid)
					.OrderBy(r => r.TimeStamp).ToArray();

				// The sigma comes from the time-ordered good readings, so the ordering above
				// matters to the outlier filter.
				var linearFilterSigma = VelocityEstimate(foundArray, 3);
				var outlierRemoved = ZValueEstimatesFor(foundArray, linearFilterSigma, DateTime.UtcNow);

				try
				{
					// Points without a usable reading fall back to z = 0 with normalized variance
					// 1, so the surface fitter always has a value for every location.
					var focusMap = SurfaceFromPoints.MakeSurface<AutoFocusBase.FocusReading, byte>(
						outlierRemoved,
						m_mask,
						m_outlierDistanceMicrons,
						xy => new AutoFocusBase.FocusReading(xy, 0d,
							new AutoFocusBase.SharpnessReading { NormalizedVariance = 1d }),
						10000,
						10d);
					return focusMap;
				}
				//Unexpected condition (probably too few points were found), write the focus table
				//(which may include a bad reading) to disk and throw.
				catch (InvalidOperationException ex)
				{
					WriteFocusTable(m_folder, foundPoints);
					Log.TraceWarning(FocusInfoMakerResources.MessageScanFocusFindingFailedGeneric, ex);
					throw new ScanFocusFindingFailedException(FocusInfoMakerResources.MessageUnexpectedFocusFindingFailure);
				}
			}
		}

		/// <summary>
		/// Always writes the focus table, so the readings taken so far are kept even when this
		/// throws for having fewer than minimumPointCount good readings.
		/// </summary>
		private void HandleOutOfRegions(Dictionary<PointD_3D, AutoFocusBase.FocusReading> foundPoints, int foundPointCount, int minimumPointCount)
		{
			string message = FocusInfoMakerResources.MessageOutOfMeasurementRegions;
			Log.TraceDebug(message);
			WriteFocusTable(m_folder, foundPoints);
			if(foundPointCount<minimumPointCount)
				throw new ScanFocusFindingFailedException(message);

			Log.TraceInformation(FocusInfoMakerResources.MessageFocusPointsFoundBeforeRegionsRanOut, foundPointCount);
		}
		#endregion
		#region For testing utls only
		/// <summary>
		/// Replaces the whole script path, not only the folder, because the Focus_ScriptPath getter
		/// returns a non-empty value as is.
		/// </summary>
		internal void SetTestFocusScriptFolder(string acapellaScriptFolder)
		{
			m_focusScriptPath = acapellaScriptFolder;
		}
		#endregion //For testing utls only
		
		#region Acapella Helpers
		
		private void StopAutoFocus(Acapella.AcapellaContainer container)
		{
			container.SetScalar(false, FocusInfoMakerResources.AcapellaContinuingComputingFocus);
		}

		private void SetMaskImage(Acapella.AcapellaContainer container, byte[,] mask)
		{
			container.SetArray(mask, FocusInfoMakerResources.RegionMask);
		}
		/// <summary>
		/// Convert a point described in Acapella format to some managed point types
		/// </summary>
		public class AcapellaPoint
		{
			PointD_3D m_point;
			
			public AcapellaPoint(string xmlDescription)
			{
				Point = ParseFromXml(xmlDescription);
			}

            public PointD_3D Point
			{
				get
				{
					return m_point;
				}
				private set
				{
					m_point = value;
				}
			}

			PointD_3D ParseFromXml(string xmlString)
			{
				double x, y, z;
				var xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(xmlString);
				XmlElement root = xmlDoc.DocumentElement;
				if(!NameHelpers.NamesMatch(root.Name, FocusInfoMakerResources.AcapellaPointElement))
					throw new System.IO.InvalidDataException( String.Format(FocusInfoMakerResources.ExceptionXmlNodeMismatch, root.Name) );
				// Coordinates are read from the root's first child, not from the root itself.
				XmlNode node = root.FirstChild;

				// double.Parse uses the invariant culture, so the result does not depend on the
				// machine's decimal separator.
				x = double.Parse(node.SelectSingleNode(FocusInfoMakerResources.AcapellaCoordinateX).InnerText, System.Globalization.CultureInfo.InvariantCulture);
				y = double.Parse(node.SelectSingleNode(FocusInfoMakerResources.AcapellaCoordinateY).InnerText, System.Globalization.CultureInfo.InvariantCulture);
				z = double.Parse(node.SelectSingleNode(FocusInfoMakerResources.AcapellaCoordinateZ).InnerText, System.Globalization.CultureInfo.InvariantCulture);
				return new PointD_3D(x, y, z);
			}
		}

		/// <summary>
		/// Convert a rectangle described in managed types to Acapella format type
		/// </summary>
		public class AcapellaRectangle
		{
			RectangleD m_rect;

			public AcapellaRectangle(RectangleD r)
			{
				m_rect = r;
			}

			public string ToXml()
			{
				var sb = new StringBuilder();

                using (var wr = Acapella.AcapellaContainer.MakeAcapellaXmlWriter(sb))
				{
					wr.WriteStartElement(FocusInfoMakerResources.AcapellaRectElement);
					wr.WriteElementString(FocusInfoMakerResources.AcapellaLeft, m_rect.Left.ToString(FocusInfoMakerResources.AcapellaDoubleFormat));
					wr.WriteElementString(FocusInfoMakerResources.AcapellaRight, m_rect.Right.ToString(FocusInfoMakerResources.AcapellaDoubleFormat));
					wr.WriteElementString(FocusInfoMakerResources.AcapellaTop, m_rect.Top.ToString(FocusInfoMakerResources.AcapellaDoubleFormat));
					wr.WriteElementString(FocusInfoMakerResources.AcapellaBottom, m_rect.Bottom.ToString(FocusInfoMakerResources.AcapellaDoubleFormat));
					wr.WriteEndElement();
				}
                return sb.ToString();
			}
		}
		#endregion
	}
}
