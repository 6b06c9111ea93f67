using System;
using Cyvirel.Assay;
using Cyvirel.ClassifierData;
using Mango.Data;

namespace Mango.Views
{
    /// <summary>
    /// Region whose id and type names are both the colocalization region name, matching the coloc
    /// table column tag.
    /// </summary>
    public class ColocRegion : ProcessRegion, INamedRegionId, INamedRegionType
    {
        public String IdName
        {
            get { return Mango.Data.CategoryTableContents.ColocRegionName; }
        }

        public String TypeName
        {
            get { return Mango.Data.CategoryTableContents.ColocRegionName; }
        }
    }
}
