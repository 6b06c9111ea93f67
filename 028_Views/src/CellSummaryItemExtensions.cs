/*
 * Maps each cell summary item to display text fetched from string resources by numeric ID. There
 * is one method each for tooltips, titles and units. For Density and TissueArea, the tooltip and
 * units depend on the coordinate space, while titles ignore it. Each method throws for any item
 * other than the four it handles, so a new CellSummaryItem value needs a case in all three.
 */
using FenteRia;
using Mango.Views;


///<summary>Titles, tooltips and units in the app style, given a cell summary item.</summary>
internal static class CellSummaryItemExtensions {
  ///<summary>A tooltip in the app style.</summary>
  internal static string GetSummaryItemTooltip(this CellSummaryItem summary, CoordinateSpace space) {
    switch (summary) {
      case CellSummaryItem.CellId: return StringResources.GetString(311637131);
      // Any space other than Pixels takes the second resource, so a new CoordinateSpace value
      // falls into that branch instead of throwing.
      case CellSummaryItem.Density: return space == CoordinateSpace.Pixels ? StringResources.GetString(311637338) : StringResources.GetString(311637369);
      case CellSummaryItem.TissueArea: return space == CoordinateSpace.Pixels ? StringResources.GetString(311637259) : StringResources.GetString(311637311);
      case CellSummaryItem.TotalCells: return StringResources.GetString(311637487);
      // All three methods build the unrecognized-item exception from the same resource message.
      default: throw EnumUtils.UnrecognizedException(summary, StringResources.GetString(311637441));
    }
  }

  ///<summary>A title in the app style.</summary>
  internal static string GetSummaryItemTitle(this CellSummaryItem summary) {
    switch (summary) {
      case CellSummaryItem.CellId: return StringResources.GetString(311637433);
      case CellSummaryItem.Density: return StringResources.GetString(311637408);
      case CellSummaryItem.TissueArea: return StringResources.GetString(311637422);
      case CellSummaryItem.TotalCells: return StringResources.GetString(311637377);
      default: throw EnumUtils.UnrecognizedException(summary, StringResources.GetString(311637441));
    }
  }

  ///<summary>The units in the app style.</summary>
  internal static string GetSummaryItemUnits(this CellSummaryItem summary, CoordinateSpace space) {
    switch (summary) {
      case CellSummaryItem.CellId: return StringResources.GetString(311637616);
      case CellSummaryItem.Density: return space == CoordinateSpace.Pixels ? StringResources.GetString(311637577) : StringResources.GetString(311637606);
      case CellSummaryItem.TissueArea: return space == CoordinateSpace.Pixels ? StringResources.GetString(311637751) : StringResources.GetString(311637544);
      // TotalCells uses the same resource ID here as for its tooltip, so its units and tooltip
      // text are always identical.
      case CellSummaryItem.TotalCells: return StringResources.GetString(311637487);
      default: throw EnumUtils.UnrecognizedException(summary, StringResources.GetString(311637441));
    }
  }
}
