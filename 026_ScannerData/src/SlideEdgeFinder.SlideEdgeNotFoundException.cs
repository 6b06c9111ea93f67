using System;

namespace Scanner.Data
{
    public static partial class SlideEdgeFinder
    {
        /// <summary>No reading located the slide edge.</summary>
        public class SlideEdgeNotFoundException : Exception
        {
            public SlideEdgeNotFoundException() : base("Slide edge not found.") { }
        }
    }
}
