using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;

using Mango.Data;
using Mango.Serialization;

namespace Mango.Views
{
    /// <summary>
    /// This class specializes TableViewTypeSettings for object based statistics.
    /// </summary>
    [MangoSerialization(SerializeAs="ObjectTableViewSettings")]
    abstract public class ObjectTableViewSettings : TableViewTypeSettings, IMangoSerializable
    {
        // options
        private StatisticsTableType m_tableType;

        /// <summary>
        /// Set false if protocol does not support tissue segmentation
        /// </summary>
        bool m_ProcedureHasTissue;

        /// <summary>
        /// If true, use all enumerated data
        /// </summary>
        protected bool m_reportAllComponents = false;

        /// <summary>
        /// If true, use all enumerated data
        /// </summary>
        protected bool m_reportAllClasses = false;

        /// <summary>
        /// Construct with no corresponding image or tissue table to read
        /// </summary>
        /// <param name="type"></param>
        public ObjectTableViewSettings ( StatisticsTableType type )
        {
            // The abstract AvailableComponentStats is called from this constructor, so a derived
            // override runs before the derived constructor body and must not depend on state set
            // there.
            ProcedureHasTissue = true;
            m_tableType = type;
            // The positive-per-component stat is preselected only when the derived type offers it.
            // Otherwise the selection stays empty. The setter raises a change notification from
            // inside the constructor.
            if ( AvailableComponentStats.Contains ( AqNaming.CxPositivePerComponent ) )
                SelectedComponentStats = new[] { AqNaming.CxPositivePerComponent };
        }

        /// <summary>
        /// Set to false if protocol has no tissue.
        /// </summary>
        public bool ProcedureHasTissue
        {
            get
            {
                return m_ProcedureHasTissue;
            }
            set
            {
                m_ProcedureHasTissue = value;
            }
        }

        /// <summary>
        /// Indicates the table being rendered
        /// </summary>
        public StatisticsTableType TableType
        {
            get
            {
                return m_tableType;
            }
        }

        /// <summary>
        /// Sets the table type
        /// </summary>
        /// <param name="type"></param>
        void constructCopy(StatisticsTableType type)
        {
            m_tableType = type;
        }

        /// <summary>
        /// True if explicit list of classes is to be produced in the data
        /// </summary>
        public bool UseSelectedClasses
        {
            get
            {
                // This depends on the full class list, not on the selection, so an empty
                // AllClasses gives false even when classes are selected.
                return AllClasses.Length > 0;
            }
        }

        /// <summary>
        /// Returns the lis of all classes recognized in the sourceProtocol.
        /// Set allClasses from m_sourceProtocol.
        /// </summary>
        public string[] AllClasses
        {
            get { return m_allClasses; }
            // Equal contents (ordinal, same order) skip both the store and the notification. Null
            // is stored as an empty array so the SequenceEqual calls in SameAs get an array. This
            // setter raises the image-settings notification, unlike the selection setters.
            set
            {
                // false if changed.
                if ( isSameAsHelper ( value, m_allClasses ) )
                    return;

                // Set all classes.
                m_allClasses = value ?? new string[ 0 ];
                // Raise notifier to `everything changed`; it'll get handled.
                SendViewSettingsChanged ( this, ViewChangeInfo.evci_ImageSettingsChangedOmnibus );
            }
        }

        /// <summary>
        /// Full list of phenotype names, one array for each
        /// phenotype schema id
        /// </summary>
        public IReadOnlyList<string[]> AllPhenotypes
        {
            get
            {
                // A new list is built on every read. It is empty when there are no shared
                // settings, no phenotype details or no schema ids, and otherwise holds one name
                // array per schema id, in SchemaIds order.
                if ( SharedSettings == null || SharedSettings.PhenotypeDetails == null )
                {
                    return new List<string[]>();
                }

                var details = SharedSettings.PhenotypeDetails;
                if ( details != null && details.SchemaIds.Any() )
                {
                    return details.SchemaIds
                        .Select ( id =>
                        {
                            var results = details.GetResults ( id );
                            return results.Select ( r => r.Phenotype.Name ).ToArray ();
                        } ).ToList ();
                }
                return new List<string[]>();
            }
        }
        
        /// <summary>
        /// Returns the full list of component names.
        /// Set allComponents from m_sourceProtocol.
        /// </summary>
        public string[] AllComponents
        {
            get { return m_allComponents; }
            // Same rules as AllClasses: a content match is ignored, null becomes empty, and the
            // image-settings notification is raised.
            set
            {
                // false if changed.
                if ( isSameAsHelper ( value, m_allComponents ) )
                    return;

                // Set all components.
                m_allComponents = value ?? new string[ 0 ];
                // Raise notifier to `everything changed`; it'll get handled.
                SendViewSettingsChanged ( this, ViewChangeInfo.evci_ImageSettingsChangedOmnibus );
            }
        }

        /// <summary>
        /// Used to process classes ( select & reporting all classes ).
        /// Set selectedClasses from m_sourceProtocol.
        /// </summary>
        public string[] SelectedClasses
        {
            get { return m_selectedClasses; }
            // Any selection that differs from the full list clears ReportAllClasses. The flag is
            // cleared directly, so the single notification below covers both changes. A selection
            // equal to the full list does not set the flag back to true.
            set
            {
                // false if changed.
                if ( isSameAsHelper ( value, m_selectedClasses ) )
                    return;

                // Set selectedClasses.
                m_selectedClasses = value ?? new string[ 0 ];
                // AllClasses !isSameAs SelectedClasses? reportAllClasses = false.
                if ( !isSameAsHelper ( m_selectedClasses, m_allClasses ) ) m_reportAllClasses = false;
                // Raise notifier to `everything changed`; it'll get handled.
                SendViewSettingsChanged ( this, ViewChangeInfo.evci_TableSettingsChangedOmnibus );
            }
        }

        /// <summary>
        /// Used to process compartments
        /// </summary>
        public string [] SelectedCompartments
        {
            get
            {
                return m_selectedCompartments;
            }
            set
            {
                if ( isSameAsHelper ( value, m_selectedCompartments ) )
                    return;
                m_selectedCompartments = value ?? new string [ 0 ];
                SendViewSettingsChanged ( this, ViewChangeInfo.evci_TableSettingsChangedOmnibus );
            }
        }

        /// <summary>
        /// Used to process components ( select & reporting all components ).
        /// Set selectedComponents from m_sourceProtocol.
        /// </summary>
        public string[] SelectedComponents
        {
            get { return m_selectedComponents; }
            // Same rule as SelectedClasses: a selection that differs from AllComponents clears
            // ReportAllComponents without a separate notification.
            set
            {
                // false if changed.
                if ( isSameAsHelper ( value, m_selectedComponents ) )
                    return;

                // Set selectedComponents.
                m_selectedComponents = value ?? new string[ 0 ];
                // AllComponents !isSameAs SelectedComponents? reportAllComponents = false.
                if ( !isSameAsHelper ( m_selectedComponents, m_allComponents ) ) m_reportAllComponents = false;
                // Raise notifier to `everything changed`; it'll get handled.
                SendViewSettingsChanged ( this, ViewChangeInfo.evci_TableSettingsChangedOmnibus );
            }
        }

        /// <summary>
        /// Calculated with allStats MINUS selected.
        /// </summary>
        public string[] SelectedPositionStats
        {
            get { return m_selectedPositionStats; }
            set
            {
                // Return if nothing changed.
                if ( isSameAsHelper ( value, m_selectedPositionStats ) )
                    return;

                // Else set and notify.
                m_selectedPositionStats = value ?? new string[ 0 ];
                SendViewSettingsChanged ( this, ViewChangeInfo.evci_TableSettingsChangedOmnibus );
            }
        }

        /// <summary>
        /// Calculated with allStats MINUS selected.
        /// </summary>
        public string[] SelectedShapeStats
        {
            get { return m_selectedShapeStats; }
            set
            {
                // Return if nothing changed.
                if ( isSameAsHelper ( value, m_selectedShapeStats ) )
                    return;

                // Else set and notify.
                m_selectedShapeStats = value ?? new string[ 0 ];
                SendViewSettingsChanged ( this, ViewChangeInfo.evci_TableSettingsChangedOmnibus );
            }
        }

        /// <summary>
        /// Calculated with allStats MINUS selected.
        /// </summary>
        public string[] SelectedComponentStats
        {
            get { return m_selectedComponentStats; }
            set
            {
                // Return if nothing changed.
                if ( isSameAsHelper ( value, m_selectedComponentStats ) )
                    return;

                // Else set and notify.
                m_selectedComponentStats = value ?? new string[ 0 ];
                SendViewSettingsChanged ( this, ViewChangeInfo.evci_TableSettingsChangedOmnibus );
            }
        }

        public bool ReportAllComponents
        {
            get
            {
                return m_reportAllComponents;
            }
            set
            {
                // Only a real change notifies. Turning the flag on points the selection at the
                // same array as AllComponents, bypassing the SelectedComponents setter. Turning it
                // off leaves the selection as it is.
                if (m_reportAllComponents != value)
                {
                    m_reportAllComponents = value;
                    if ( m_reportAllComponents )
                    {
                        // If includeAllComponents, Reset the selectedComponents = all.
                        m_selectedComponents = m_allComponents;
                    }

                    // Raise notifier to `everything changed`; it'll be handled.
                    SendViewSettingsChanged(this, ViewChangeInfo.evci_TableSettingsChangedOmnibus);
                }
            }/// set
        }/// ReportAllComponents

        public bool ReportAllClasses
        {
            get
            {
                return m_reportAllClasses;
            }
            set
            {
                // Only a real change notifies. Turning the flag on shares the AllClasses array as
                // the selection. Turning it off keeps the current selection.
                if (m_reportAllClasses != value)
                {
                    m_reportAllClasses = value;
                    if (m_reportAllClasses)
                    {
                        // If includeAllClasses, Reset the selectedClasses = all.
                        m_selectedClasses = m_allClasses;
                    }

                    // Raise notifier to `everything changed`; it'll be handled.
                    SendViewSettingsChanged(this, ViewChangeInfo.evci_TableSettingsChangedOmnibus);
                }
            }/// set
        }/// ReportAllClasses

        /// <summary>
        /// Default storage for selected classes; 
        /// empty string array normally, get's set when SelectedClasses set.
        /// </summary>
        protected string[] m_selectedClasses = new string[0];

        /// <summary>
        /// Default storage for selected components; 
        /// empty string array normally, get's set when SetComponents set.
        /// </summary>
        protected string[] m_selectedComponents = new string[0];

        /// <summary>
        /// Default storage for selected position table classes; 
        /// empty string array normally, get's set when SetPositionStats set.
        /// </summary>
        protected string[] m_selectedPositionStats = new string[0];

        /// <summary>
        /// Default storage for selected position table classes; 
        /// empty string array normally, get's set when SetShapeStats set.
        /// </summary>
        protected string[] m_selectedShapeStats = new string[0];

        /// <summary>
        /// Default storage for selected position & class counts; 
        /// empty string array normally, get's set when SetComponentStats set.
        /// </summary>
        protected string[] m_selectedComponentStats = new string[0];

        /// <summary>
        /// Default storage for selected compartments; 
        /// empty string array normally, get's set when SetCompartments set.
        /// </summary>
        protected string[] m_selectedCompartments = new string[0];

        /// <summary>
        /// Default storage for all components, when 
        /// multiple component protocol is selected. Empty
        /// string array normally, gets set when m_sourceProtocol
        /// is newly set.
        /// </summary>
        protected string[] m_allComponents = new string[0];

        /// <summary>
        /// Default storage for all `classes` of objects; 
        /// empty string array normally, gets set when m_sourceProtocol
        /// is newly set.
        /// </summary>
        protected string[] m_allClasses = new string[0];

        /// <summary>
        /// Returns true if arrays a & b are referentially equal (same object)
        /// or if both are null, or both are logically equal 
        /// (same length; each element in a equalsOrdinal corresponding element in b).
        /// </summary>
        bool isSameAsHelper(string[] a, string[] b) { return (a != null && b != null) ? a.SequenceEqual(b) : (a == null && b == null) ? true : false; }

        /// <summary>
        /// Both null counts as equal. Counts are compared first because Zip stops at the shorter
        /// sequence and would otherwise report a prefix as equal. Count() enumerates each sequence
        /// once more.
        /// </summary>
        bool isSameAsHelper(IEnumerable<string[]> a, IEnumerable<string[]> b)
        {
            if ( a == null && b == null )
            {
                return true;
            }

            if ( a == null || b == null || a.Count () != b.Count () )
            {
                return false;
            }

            return a.Zip (
                b,
                ( m, p ) => isSameAsHelper ( m , p ) 
                ).All ( x => x );
        }

        /// <summary>
        /// true if other settings are same as this
        /// </summary>
        /// <param name="rhs">settings to compare to this settings</param>
        /// <returns>true if rhs is same as this</returns>
        public override bool SameAs( TableViewTypeSettings rhs )
        {
            if (!base.SameAs(rhs))
                return false;

            // The cast throws InvalidCastException for any other settings type, and SequenceEqual
            // throws if either side holds a null array.
            ObjectTableViewSettings otherSettings = (ObjectTableViewSettings)rhs;

            // Simple item testing.
            if (
                // Full Components and FullClasses
                !m_allClasses.SequenceEqual(otherSettings.m_allClasses)
                || !m_allComponents.SequenceEqual(otherSettings.m_allComponents)
                || m_reportAllClasses != otherSettings.m_reportAllClasses
                || m_reportAllComponents != otherSettings.m_reportAllComponents

                // Selected stats
                || !m_selectedClasses.SequenceEqual(otherSettings.m_selectedClasses)
                || !m_selectedCompartments.SequenceEqual(otherSettings.m_selectedCompartments)
                || !m_selectedComponents.SequenceEqual(otherSettings.m_selectedComponents)
                || !m_selectedComponentStats.SequenceEqual(otherSettings.m_selectedComponentStats)
                || !m_selectedPositionStats.SequenceEqual(otherSettings.m_selectedPositionStats)
                || !m_selectedShapeStats.SequenceEqual(otherSettings.m_selectedShapeStats)
                ) return false;

            // m_tableType
            return m_tableType == otherSettings.m_tableType;
        }

        /// <summary>
        /// Selects all available fields.
        /// </summary>
        public override void SelectAllFields()
        {
            // all available - Class counts and stages are in overridden versions.
            ShowTmaInformation = true;
            ShowSlideInformation = true;
            ShowAnnotationID = true;
            // Clones keep the selections from sharing the available arrays. Each setter notifies
            // separately, and only when the contents actually change.
            SelectedComponentStats = ( string[] ) AvailableComponentStats.Clone ();
            SelectedShapeStats = ( string[] ) AvailableShapeStats.Clone ();
            SelectedPositionStats = ( string[] ) AvailablePositionStats.Clone ();
        }

        /// <summary>
        /// Full list of stats to display full name to user.
        /// </summary>
        abstract public string[] AllPositionStats
        {
            get;
        }

        /// <summary>
        /// The list of all available global stats.
        /// </summary>
        abstract public string[] AvailablePositionStats
        {
            get;
        }

        /// <summary>
        /// The full list of available shape stats.
        /// </summary>
        abstract public string[] AvailableShapeStats
        {
            get;
        }

        /// <summary>
        /// The full list of available class/component stats for export.
        /// </summary>
        abstract public string[] AvailableComponentStats
        {
            get;
        }

        /// <summary>
        /// Returns an exact copy of this object
        /// </summary>
        public virtual ObjectTableViewSettings DeepCopy()
        {
            return (ObjectTableViewSettings)Serialization.Serializer.DeepCopyOf(this);
        }

        /// <summary>
        /// Write settings to stream.
        /// </summary>
        /// <param name="ser">serializer to write to</param>
        public override void Serialize( Serializer ser )
        {
            // The version is written before the base data because Deserialize reads it first. A
            // new version needs a matching case in Deserialize, and field order and names must
            // stay the same on both sides.
            const int SettingsVersion = 5;
            ser.Serialize ( SettingsVersion, "version" );
            base.Serialize(ser);

            // global and class settings
            ser.Serialize ( m_allClasses, "allClasses" );
            ser.Serialize ( m_allComponents, "allComponents" );
            ser.Serialize ( m_selectedCompartments, "selectedCompartments" );

            // specific  class and component settings
            ser.Serialize ( m_selectedClasses, "selectedClasses" );
            ser.Serialize ( m_selectedComponents, "selectedComponents" );

            // position settings
            ser.Serialize ( m_selectedPositionStats, "selectedPositionStats" );

            // shape settings
            ser.Serialize ( m_selectedShapeStats, "selectedShapeStats" );

            // class and component settings
            ser.Serialize ( m_selectedComponentStats, "selectedComponentStats" );

            // The key "reportGlobal" holds the report-all-classes flag. Renaming it would stop
            // stored settings from loading.
            ser.Serialize ( m_reportAllClasses, "reportGlobal" );
            ser.Serialize ( m_reportAllComponents, "reportAllComponents" );
        }

        /// <summary>
        /// Restore view settings from stream.
        /// </summary>
        /// <param name="ser">serializer to read from</param>
        public override void Deserialize( Serializer ser )
        {            
            // This must be read before base.Deserialize to mirror the write order in Serialize.
            int version = ser.Deserialize<int> ( "version" );
            base.Deserialize(ser);

            switch (version)
            {
                case 5:
                case 4:
                case 3:
                case 2:
                    // Versions 3 and 4 stored an "allPhenotypes" entry in different shapes. It is
                    // read and discarded, and version 5 no longer writes it.
                    if ( version == 4 )
                        ser.Deserialize<List<string[]>> ( "allPhenotypes" );
                    else if ( version == 3 )
                        ser.Deserialize<string[]> ( "allPhenotypes" );

                    // global and class settings other elements dervied from these
                    m_allClasses = ser.Deserialize<string[]> ( "allClasses" );
                    m_allComponents = ser.Deserialize<string[]> ( "allComponents" );
                    m_selectedCompartments = ser.Deserialize<string[]> ( "selectedCompartments" );
                    // Falls through to the fields every version shares. Version 1 has no
                    // all-classes, all-components or compartments entries, so those fields keep
                    // their current values.
                    goto case 1;
                case 1:
                    // specific class and component settings
                    m_selectedClasses = ser.Deserialize<string[]> ( "selectedClasses" );
                    m_selectedComponents = ser.Deserialize<string[]> ( "selectedComponents" );

                    // position settings
                    m_selectedPositionStats = ser.Deserialize<string[]> ( "selectedPositionStats" );

                    // shape settings
                    m_selectedShapeStats = ser.Deserialize<string[]> ( "selectedShapeStats" );

                    // class and component settings
                    m_selectedComponentStats = ser.Deserialize<string[]>( "selectedComponentStats" );

                    m_reportAllClasses = ser.Deserialize<bool> ( "reportGlobal" );
                    m_reportAllComponents = ser.Deserialize<bool>( "reportAllComponents" );

                    break;
                default:
                    // Any version above 5 or below 1 throws here, after the base settings have
                    // already been read.
                    throw new ArgumentOutOfRangeException(
                        "version",
                        String.Format("{0} is not a recognized issue summary view settings version", version ));
                    }

        }
    }
}
