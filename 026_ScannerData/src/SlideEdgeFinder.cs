/*
 * Estimates a slide edge position by running an Acapella script over a mono image. The script
 * returns per-ribbon edge estimates as XML, which EdgeResults parses into points. FindEdge drops
 * readings with negative X, keeps those within two standard deviations of the mean X, and averages
 * their X, while Y is averaged over every reading. The script path is built once and cached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Acapella;
using FenteRia;
using Mango.Data;

namespace Scanner.Data
{
	public static partial class SlideEdgeFinder
	{
		public static PointD FindEdge(this AcapellaEngine engine, MonoImageWithExtent<byte> image, int ribbonCount = 8)
		{
			PointD[] readings = SlideEdgeFinder.FindEdges(engine, image, ribbonCount);
			// Negative X marks a reading to discard; if none remain, SlideEdgeNotFoundException is
			// thrown.
			PointD[] keptReadings = readings.Where((PointD point) => point.X >= 0.0).ToArray<PointD>();
			if (keptReadings.Length == 0)
			{
				Log.TraceWarning("SlideEdgeFinder: all edge readings were rejected");
				throw new SlideEdgeFinder.SlideEdgeNotFoundException();
			}
			double meanX = (from point in keptReadings
			where point.X >= 0.0
			select point.X).Sum() / keptReadings.Length;
			// Divides by the count of kept readings minus one, but never by less than one.
			double sigmaX = Math.Sqrt(keptReadings.Sum((PointD point) => Math.Pow(point.X - meanX, 2.0)) / Math.Max(keptReadings.Length - 1, 1));
			// Example: seven X values of 10 and one of 30 give a mean of 12.5 and a sigma of about
			// 7.07. The band is then about -1.6 to 26.6, so 30 falls out and the resulting X is
			// 10.
			Range<double> range = new Range<double>(meanX - 2.0 * sigmaX, meanX + 2.0 * sigmaX);
			PointD[] inRangeReadings = keptReadings.Where((PointD point) => range.Contains(point.X)).ToArray<PointD>();
			// Y uses all readings, including those rejected for negative X or for falling outside
			// the band.
			PointD averageEdge = new PointD(inRangeReadings.Sum((PointD point) => point.X) / inRangeReadings.Length, readings.Sum((PointD point) => point.Y) / readings.Length);
			Log.TraceDebug("Average tangent X value: {0}", new object[]
			{
				averageEdge.ToPoint
			});
			return averageEdge;
		}

		internal static PointD[] FindEdges(AcapellaEngine engine, MonoImageWithExtent<byte> image, int ribbonCount)
		{
			using (AcapellaContainer c = new AcapellaContainer())
			{
				c.SetArray(image.Image, "Image");
				SizeD size = image.PixelSizeMicrons;
				c.SetScalar<double>(size.Width, "PixelSize");
				c.SetScalar<int>(ribbonCount, "RibbonCount");
				using (AcapellaScript script = new AcapellaScript())
				{
					engine.ParseScript(script, SlideEdgeFinder.ScriptPath);
					engine.RunScript(script, c);
				}
				// The estimates are read while the container is still open, before it is disposed.
				SlideEdgeFinder.EdgeResults edgeResults = new SlideEdgeFinder.EdgeResults(c.GetString("EdgeEstimates"));
				return edgeResults.ToPoints();
			}
		}

		private static string ScriptPath
		{
			get
			{
				// m_scriptPath is public, so a non-empty value set elsewhere is used instead of
				// the default file in the script folder.
				if (string.IsNullOrEmpty(SlideEdgeFinder.m_scriptPath))
				{
					SlideEdgeFinder.m_scriptPath = Path.Combine(AcapellaScriptRunner.ScriptFolder, "SlideEdgeEstimation.ascr");
				}
				return SlideEdgeFinder.m_scriptPath;
			}
		}

		public static string m_scriptPath;

		private sealed class EdgeResults
		{
			/// <summary>
			/// Expects an &lt;array&gt; root whose children each contain edge_x and center_y
			/// elements; parsing uses the invariant culture.
			/// </summary>
			public EdgeResults(string estimatesArrayXmlString)
			{
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml(estimatesArrayXmlString);
				XmlElement documentElement = xmlDocument.DocumentElement;
				if (!NameHelpers.NamesMatch(documentElement.Name, "array"))
				{
					throw new InvalidDataException(string.Format("Array XML must start with an <array> element.  The string started with <{0}>", documentElement.Name));
				}
				this.m_estimates = new List<PointD>();
				for (int i = 0; i < documentElement.ChildNodes.Count; i++)
				{
					// A child without edge_x or center_y makes SelectSingleNode return null, and
					// parsing then throws.
					XmlNode xmlNode = documentElement.ChildNodes[i];
					double x = double.Parse(xmlNode.SelectSingleNode("edge_x").InnerText, CultureInfo.InvariantCulture);
					double y = double.Parse(xmlNode.SelectSingleNode("center_y").InnerText, CultureInfo.InvariantCulture);
					this.m_estimates.Add(new PointD(x, y));
				}
			}

			public PointD[] ToPoints()
			{
				return this.m_estimates.ToArray();
			}

			private List<PointD> m_estimates;
		}
	}
}
