/*
 * Moves the first renderer whose exact runtime type is ProcessRegionRenderer to the end of the
 * list, in place, leaving the other renderers in their relative order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Mango.Data;

namespace Mango.Views
{
    /// <summary>
    /// Encapuslates helper calls for overlays
    /// </summary>
    public static class OverlayHelpers
    {
        public static void MakeProcessRendererLastToDraw(this List<IOverlayRenderer<FieldVan>> overlayRenderers)
        {
            // Exact type match, so subclasses are not moved.
            var index = overlayRenderers.FindIndex(
                e => e.GetType() == typeof(ProcessRegionRenderer));
            if (index >= 0)
            {
                if (index < overlayRenderers.Count - 1)
                {
                    var ele = overlayRenderers[index];
                    overlayRenderers.RemoveAt(index);
                    // After the removal, inserting at Count appends.
                    overlayRenderers.Insert(overlayRenderers.Count, ele);
                }
            }
        } 
    }
}
