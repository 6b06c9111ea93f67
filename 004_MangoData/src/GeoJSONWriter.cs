/*
 * Writes a list of annotations to a file as one GeoJSON FeatureCollection. WriteAnnotations opens
 * the file and writes the opening of the collection. It turns each annotation, with its status
 * from AnnotationRules, into a Feature string, writes them all, then writes the closing brackets.
 * Each Feature is built in a StringBuilder in a fixed order: the geometry fragment, which ends in
 * a comma, then the properties object, then the closing brace. ROI perimeters are first put in a
 * consistent winding order, decided by the turn at their lowest-X vertex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FenteRia;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Mango.Data
{
    public static class GeoJSONWriter
    {
        /// <summary>
        /// Writes a collection of <see cref="AnnotationBase">annotations</see> to the specified path>.
        /// </summary>
        /// <param name="annos">Annotations to write</param>
        /// <param name="path">Path to write annotations to</param>
        public static void WriteAnnotations(IList<AnnotationBase> annos, string path)
        {
            // Features are collected as strings first, so they can be joined with separators and
            // no comma is left after the last one.
            var json = new List<string>();

            // StreamWriter(path) creates the file, or overwrites it if it exists, and disposing it
            // flushes the footer.
            using (StreamWriter writer = new StreamWriter(path))
            {
                WriteFeatureCollectionHeader(writer);

                foreach (var anno in annos)
                {
                    AnnotationEvent.EventType eventType = AnnotationRules.GetStatus(anno);
                    json.Add(ConvertAnnoToFeature(anno, eventType));
                }

                // Features are separated by a comma and a newline, as a JSON array needs.
                var text = string.Join("," + Environment.NewLine, json);
                writer.Write(text);

                WriteFeatureCollectionFooter(writer);
            }
        }

        private static void WriteFeatureCollectionHeader(StreamWriter writer)
        {
            // Opens both the outer object and the features array; WriteFeatureCollectionFooter
            // closes them in reverse order.
            writer.Write("{ \"type\": \"FeatureCollection\", \"features\": ["); 
        }

        private static string ConvertAnnoToFeature(AnnotationBase anno, AnnotationEvent.EventType eventType)
        {
            var builder = new StringBuilder("{ \"type\": \"Feature\", ");

            if (anno is ROIAnnotation)
            {
                AddPolygon((ROIAnnotation)anno, builder);                
            }
            else if (anno is RectangleAnnotation)
            {
                AddPolygon((RectangleAnnotation)anno, builder);
            }
            else
            {
                // Annotations other than ROI and rectangle still get a geometry, a polygon holding
                // the single point [0, 0], so every Feature has the same shape.
                AddDefaultGeometry(builder);
            }
            AddProperties(anno, eventType, builder);
            builder.Append("}");
            return builder.ToString();
        }

        private static void AddPolygon(ROIAnnotation anno, StringBuilder builder)
        {
            AddType(builder);
            
            foreach (var p in PerimeterInClockwiseOrder(anno.Perimeter))
            {
                // Invariant formatting keeps '.' as the decimal separator whatever the current
                // culture, so 1.5 is never written as "1,5", which would break the JSON.
                builder.Append(FormattableString.Invariant($"[{p.X}, {p.Y}],"));
            }
            // Drops the comma after the last point, so CloseCoordinates' "]]}," closes the ring
            // and the coordinates, as for rectangles.
            builder.Remove(builder.Length-1, 1);
            CloseCoordinates(builder);
        }

        private static void AddPolygon(RectangleAnnotation anno, StringBuilder builder)
        {
            RectangleD b = anno.Bounds;
            AddType(builder);
            // Five points go clockwise around the corners and end on the starting corner, so the
            // ring is closed the way GeoJSON polygons need.
            builder.Append(FormattableString.Invariant($"[{b.Left}, {b.Top}],"));
            builder.Append(FormattableString.Invariant($"[{b.Left}, {b.Bottom}],"));
            builder.Append(FormattableString.Invariant($"[{b.Right}, {b.Bottom}],"));
            builder.Append(FormattableString.Invariant($"[{b.Right}, {b.Top}],"));
            builder.Append(FormattableString.Invariant($"[{b.Left}, {b.Top}]"));
            CloseCoordinates(builder);
        }

        private static void AddDefaultGeometry(StringBuilder builder)
        {
            builder.Append("\"geometry\": {\"type\": \"Polygon\", \"coordinates\": [[[0, 0]]]},");
        }

        private static void AddType(StringBuilder builder)
        {
            // The two brackets open the coordinates array and its single ring, which
            // CloseCoordinates then closes.
            builder.Append("\"geometry\": {\"type\": \"Polygon\", \"coordinates\": [[");
        }

        private static void CloseCoordinates(StringBuilder builder)
        {
            builder.Append("]]},");
        }

        private static void AddProperties(AnnotationBase anno, AnnotationEvent.EventType eventType, StringBuilder builder)
        {
            string typeName = anno.GetType().FullName;
            // Strips the namespace and the "Annotation" suffix plus any trailing digits, e.g.
            // "Mango.Data.ROIAnnotation" and "Mango.Data.ROIAnnotation2" both become "ROI".
            Match match = Regex.Match(typeName, @"Mango\.Data\.(.+?)Annotation\d*$");
            if (match.Success)
            {
                // When the pattern matches, this count is always 2 (the whole match plus the one
                // capture group).
                if (match.Groups.Count == 2)
                {
                    typeName = match.Groups[1].Value;
                }
            }

            var tagsList = AnnotationRules.GetTags(anno).ToList();
            // Sorting makes the same tag set give the same text whatever order GetTags returns,
            // e.g. {"b", "a"} becomes "a+b".
            tagsList.Sort();
            string tags = string.Join("+", tagsList.ToArray());
            
            builder.Append($"\"properties\": {{\"type\": \"{typeName}\", \"status\": \"{eventType}\", \"tags\": \"{tags}\"}}");
        }

        private static void WriteFeatureCollectionFooter(StreamWriter writer)
        {
            writer.Write("] }");  
        }

        private static IEnumerable<PointD> PerimeterInClockwiseOrder(IList<PointD> exterior)
        {
            // Expects a closed ring whose last point repeats the first; an empty list, or one with
            // a single point, fails on indexing.
            PointD min = exterior[0];
            int minDex = 0;
            // Finds the vertex with the smallest X, breaking ties by smallest Y, skipping the
            // duplicate closing point; the turn at this extreme vertex gives the ring's
            // orientation.
            for (int i = 1; i <= exterior.Count - 2; i++)
            {
                if (exterior[i].X < min.X || exterior[i].X == min.X && exterior[i].Y < min.Y)
                {
                    min = exterior[i];
                    minDex = i;
                }
            }

            PointD prev;
            if (minDex == 0)
                prev = exterior[exterior.Count-2];  // -2 because last coordinate is the same as the first
            else
                prev = exterior[minDex - 1];

            // minDex is at most Count-2, so minDex+1 is always a valid index.
            PointD next = exterior[minDex + 1];
            PointD val = min;

            // This is the cross product of (val - prev) and (next - prev). For example, prev
            // (0,1), val (0,0) and next (1,0) give 0*(-1) - 1*(-1) = 1, so the ring is returned
            // unchanged.
            if ((val.X - prev.X) * (next.Y - prev.Y) - (next.X - prev.X) * (val.Y - prev.Y) < 0)
            {
                // Counter-clockwise, so reverse the list
                return exterior.Reverse();
            }
            else
            {
                // Already clockwise, so just return it
                return exterior;
            }
        }
    }
}
