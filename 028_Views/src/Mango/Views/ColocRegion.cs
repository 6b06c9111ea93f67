/*
 * Wraps a colocalization mask as a process region placed at the origin, and gives the
 * colocalization region name as both its id and its type name.
 */
using System;
using Cyvirel.ClassifierData;
using Mango.Data;

namespace Mango.Views
{
    public class ColocRegion : ProcessRegion, INamedRegionId, INamedRegionType
    {
        public ColocRegion(byte[,] mask) : base(new Region(mask, System.Drawing.Point.Empty)) { }

        public String IdName
        {
            get { return CategoryTableContents.ColocRegionName; }
        }

        public String TypeName
        {
            get { return CategoryTableContents.ColocRegionName; }
        }
    }
}
