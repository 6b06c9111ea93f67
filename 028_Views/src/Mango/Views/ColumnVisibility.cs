/*
 * Decides whether a grid column is shown, using the TableContentIdentification in its Tag and
 * three flags in TableViewTypeSettings. Each Found helper sets its out value from its flag and
 * returns whether the column is of its kind. GetVisibility tries TMA, then slide, then annotation
 * ID, and shows every other column.
 */
namespace Mango.Views
{
    using System.Windows.Forms;

    public class ColumnVisibility
	{
        // Fields
        private TableViewTypeSettings settings;

        // Methods
        public ColumnVisibility(TableViewTypeSettings settings)
        {
            this.Settings = settings;
        }

        protected bool FoundVisibilityForAnnotationIDColumn(TableContentIdentification column, out bool visible)
        {
            // The out value is set even when the name does not match, so callers must check the
            // return value first.
            visible = this.Settings.ShowAnnotationID;
            return column.GetSerializationName() == TableContentIDFactory.AnnotationIdName;
        }

        protected bool FoundVisibilityForSlideInfoColumn(TableContentIdentification column, out bool visible)
        {
            visible = this.Settings.ShowSlideInformation;
            return column.GetSerializationName() == TableContentIDFactory.SlideName;
        }

        protected bool FoundVisibilityForTMAColumn(TableContentIdentification column, out bool visible)
        {
            visible = this.Settings.ShowTmaInformation;
            return column.GetSerializationName() == TableContentIDFactory.TMAName;
        }

        public virtual bool GetVisibility(DataGridViewColumn column)
        {
            bool visible = false;
            // Tag must hold a TableContentIdentification, otherwise the cast throws.
            TableContentIdentification tag = (TableContentIdentification)column.Tag;
            if (this.FoundVisibilityForTMAColumn(tag, out visible))
            {
                return visible;
            }
            if (this.FoundVisibilityForSlideInfoColumn(tag, out visible))
            {
                return visible;
            }
            // For a non-annotation column the helper returns false, so !false makes it visible.
            // For the annotation column with ShowAnnotationID false, !true || false hides it.
            return (!this.FoundVisibilityForAnnotationIDColumn(tag, out visible) || visible);
        }

        // Properties
        public TableViewTypeSettings Settings
        {
            get
            {
                return this.settings;
            }
            set
            {
                this.settings = value;
            }
        }
	}
}
