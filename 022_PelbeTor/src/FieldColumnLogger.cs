/*
 * Passes each column from the upstream source through unchanged, tracing a debug line with the
 * tag, a running batch number and every field's valid extent as the column is pulled, so logging
 * happens only as a consumer enumerates.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace PelbeTor
{
	///<summary>Logs estimates about columns passing through the pipeline. May log several columns.</summary>
	public class FieldColumnLogger: FieldColumnSource
	{
		private string m_tag;

		public FieldColumnLogger(IEnumerable<FieldColumn> source, string tag)
			: base(source)
		{
			m_tag = tag;
		}
		
		public override IEnumerator<FieldColumn> GetEnumerator()
		{
			// The counter is local to each enumeration, so a second pass over the logger starts
			// again at batch 0.
			int batchNumber = 0;
			foreach (var column in m_source)
			{
				FenteRia.Log.TraceDebug("FieldColumnLogger.{0}: batch {1} with {2} fields' valid extents",
					m_tag, batchNumber++,
					FenteRia.StringUtil.ConcatenateEnglish(column.Select(a => a.ValidExtent.ToString()), false));
				yield return column;
			}
		}
	}
}
