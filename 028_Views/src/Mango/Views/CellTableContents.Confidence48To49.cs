/*
 * Exposes confidence values 48 and 49 as properties that each pass their index to GetConfidence.
 */
using System;

namespace Mango.Views
{
    internal abstract partial class CellTableContents : BaseTableContents
    {
        public String Confidence48 { get { return GetConfidence(48); } }
        public String Confidence49 { get { return GetConfidence(49); } }
    }
}
