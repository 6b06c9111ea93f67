using Mango.Data;
using System.Collections.Generic;

namespace Mango.Views
{
    /// <summary>
    /// Contains values shared among classes deriving from this.
    /// </summary>
    abstract class BaseTableContents
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseTableContents"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        protected BaseTableContents(SharedRowData data)
        {
            // The instance may be built with null data; every identity property below then reports
            // string.Empty instead of throwing.
            SharedData = data;
        }

        /// <summary>
        /// Gets or sets shared row data.
        /// </summary>
        /// <value>The shared data.</value>
        protected SharedRowData SharedData { get; set; }

        /// <summary>
        /// Gets the TMA sector's name, or string.Empty if none is specified.
        /// </summary>
        /// <value>The name of the TMA sector.</value>
        public string TMASector
        {
            get
            {
                // Gives an empty sector, not an exception, when no row data is attached. The row,
                // column and field getters follow the same rule.
                if (SharedData != null)
                {
                    return SharedData.GetTmaSector();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the TMA sector's row, or string.Empty if none is specified.
        /// </summary>
        /// <value>The name of the TMA row.</value>
        public string TMARow
        {
            get
            {
                if (SharedData != null)
                {
                    return SharedData.GetTmaRow();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the TMA sector's column, or string.Empty if none is specified.
        /// </summary>
        /// <value>The name of the TMA column.</value>
        public string TMAColumn
        {
            get
            {
                if (SharedData != null)
                {
                    return SharedData.GetTmaColumn();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the TMA sector's field, or string.Empty if none is specified.
        /// </summary>
        /// <value>The name of the TMA field.</value>
        public string TMAField
        {
            get
            {
                if (SharedData != null)
                {
                    return SharedData.GetTmaField();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the LabID, or string.Empty if the underlying data does not include the LabID.
        /// </summary>
        /// <value>The ID of the slide laboratory.</value>
        public string LabID
        {
            get
            {
                if (SharedData != null)
                {
                    return SharedData.GetLabId();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the slide ID, or string.Empty if the underlying data does not have a slide ID.
        /// </summary>
        /// <value>The ID of the slide.</value>
        public string SlideID
        {
            get
            {
                if (SharedData != null)
                {
                    return SharedData.GetSlideId();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the annotation ID, or string.Empty if the underlying data doesn't have an annotation ID.
        /// </summary>
        /// <value>The ID of the annotation.</value>
        public string AnnotationID
        {
            get
            {
                if (SharedData != null)
                {
                    // Unlike the other getters, this one has no empty fallback once SharedData is
                    // set. A null van makes the call throw.
                    return SharedData.SnapshotVan.GetCubeInfo().Name;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Builds the TMA columns.
        /// </summary>
        /// <returns>An enumerable of TableContentIdentifications.</returns>
        protected static IEnumerable<TableContentIdentification> BuildTMAColumns()
        {
            TableContentIdentification identification;
            List<TableContentIdentification> list = new List<TableContentIdentification>();

            // The list order sets the order of the TMA columns: sector, row, column, field. Every
            // column shares TMAName as its group, so they can be handled together.
            identification = new TableContentIdentification(
                TableContentIDFactory.TMASectorName, TableContentIDFactory.TMAName);
            identification.SetIndexLabel(StringResources.GetString(311636146));
            list.Add(identification);
            identification = new TableContentIdentification(
                TableContentIDFactory.TMARowName, TableContentIDFactory.TMAName);
            identification.SetIndexLabel(StringResources.GetString(311636130));
            list.Add(identification);
            identification = new TableContentIdentification(
                TableContentIDFactory.TMAColumnName, TableContentIDFactory.TMAName);
            identification.SetIndexLabel(StringResources.GetString(311636113));
            list.Add(identification);
            identification = new TableContentIdentification(
                TableContentIDFactory.TMAFieldName, TableContentIDFactory.TMAName);
            identification.SetIndexLabel(StringResources.GetString(311636097));
            list.Add(identification);

            return list;
        }

        /// <summary>
        /// Builds the slide information columns.
        /// </summary>
        /// <returns>An enumerable of TableContentIdentifications.</returns>
        protected static IEnumerable<TableContentIdentification> BuildSlideInfoColumns()
        {
            TableContentIdentification identification;
            List<TableContentIdentification> list = new List<TableContentIdentification>();

            // Lab ID comes before slide ID. Both columns are grouped under SlideName.
            identification = new TableContentIdentification(
                TableContentIDFactory.LabIDName, TableContentIDFactory.SlideName);
            identification.SetIndexLabel(StringResources.GetString(311636110));
            list.Add(identification);
            identification = new TableContentIdentification(
                TableContentIDFactory.SlideIDName, TableContentIDFactory.SlideName);
            identification.SetIndexLabel(StringResources.GetString(311636346));
            list.Add(identification);

            return list;
        }

        /// <summary>
        /// Builds the annotation ID column.
        /// </summary>
        /// <param name="sharedData">The shared data.</param>
        /// <returns>An enumerable of TableContentIdentifications.</returns>
        protected static IEnumerable<TableContentIdentification> BuildAnnotationIDColumn(SharedRowData sharedData)
        {
            List<TableContentIdentification> list = new List<TableContentIdentification>();
            // The sharedData argument itself must not be null. A missing van gives an empty list,
            // so no annotation column is added.
            if (sharedData.SnapshotVan != null)
            {
                // The column applies only when the van's cube source is a slide annotation source.
                // Any other source yields an empty list.
                if (sharedData.SnapshotVan.GetCubeSource() is QPSlideAnnotationCubeSource)
                {
                    TableContentIdentification identification = TableContentIDFactory.GetAnnotationIdColumn();
                    identification.SetIndexLabel(StringResources.GetString(311636328));
                    list.Add(identification);
                }
            }

            return list;
        }
    }
}
