/*
 * Declares the table-view contracts. These are a serializable ID-number switch and an ITable that
 * takes settings and a snapshot van, exposes its DataGridView, header names and visible columns,
 * and raises change and click events. Enums whose explicit values name summary items, scoring
 * columns and statistics table kinds complete the set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Mango.Serialization;

namespace Mango.Views
{
    public interface IShowIdNumbers : IMangoSerializable
    {
        bool ShowIdNumbers { get; set; }
    }
	public interface ITable : IDisposable
    {
		TableViewTypeSettings Settings { set; }
		Data.SnapshotVan      Van      { set; }
		DataGridView          DataGrid { get; }
		int                   NumSummaryRows { get; }

		event Action TableChanged;

		bool NeedsRegeneration();
		void Layout();

		string[,] HeaderNames  { get; }

		List<DataGridViewColumn> VisibleColumns { get; set; }

		event Action ClickNotifyEvent;
    }

    /// <summary>
    /// The explicit values start at 0 and run without gaps, so each member maps directly to a
    /// position.
    /// </summary>
    public enum ObjectSummaryItem
    {
		ObjectId     = 0,
		TotalObjects = 1,
		TissueArea   = 2,
		Density      = 3
    }
    
    public enum CellSummaryItem
    {
		CellId     = 0,
		TotalCells = 1,
		TissueArea = 2,
		Density    = 3
    }

	public enum ScoringColumns
	{
		CellCompartment   = 0,
		StainComponent    = 1,
		TissueAreaPercent = 2,
		TissueArea        = 3,
		CellCount         = 4
	}

    public enum StatisticsTableType
    {
		stt_score          = 0,
		stt_class          = 1,
		stt_segmentation   = 2,
		stt_count          = 3,
		stt_quant          = 4,
		stt_coloc          = 5
    }
}
