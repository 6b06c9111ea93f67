/*
 * Keeps one TableViewTypeSettings per StatisticsTableType in the base class dictionary, builds
 * each entry on demand through MakeTypeSettings and gives every new entry this object's
 * SharedSettings. The typed properties look an entry up with GetTypeIfPresent and cast it with as,
 * so a missing or mismatched entry gives null. The bulk setters push one value into every non-null
 * entry already in the dictionary, while the coordinate-space getters read only the first non-null
 * entry. Serialize and Deserialize use the same keys in the same order, and Deserialize reconnects
 * internal events once the dictionary has been replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mango.Data;
using Mango.Serialization;

namespace Mango.Views
{
	[MangoSerialization( SerializeAs = "TableViewSettings" )]
	public partial class TableViewSettings : SettingsByType<StatisticsTableType, TableViewTypeSettings>, IMangoSerializable
	{
		/// <summary>
		/// Version 3 streams carry SharedSettings, version 2 streams are read without it, and
		/// version 1 is rejected.
		/// </summary>
		private const int SERIALIZATION_VERSION = 3;

		#region Constructors

		/// <summary>
		/// A null viewSettings gives null rather than an exception.
		/// </summary>
		public static TableViewSettings GetTableViewSettings( ViewSettings viewSettings )
		{
			if( viewSettings == null )
				return null;
			return viewSettings.TableViewSettings;
		}
		#endregion

		#region Public Instance Properties

		/// <summary>
		/// Get the settings for the per-class table
		/// </summary>
		public ClassTableViewSettings ClassTableViewSettings { get { return GetTypeIfPresent(StatisticsTableType.stt_class) as ClassTableViewSettings; } }
		
		/// <summary>
		/// When this entry is created, MakeTypeSettings also stores the same instance on
		/// SharedSettings.ScoreViewSettings.
		/// </summary>
		public ScoreViewSettings ScoreViewSettings { get { return GetTypeIfPresent( StatisticsTableType.stt_score ) as ScoreViewSettings; } }

		/// <summary>
		/// Get the settings for the per-cell table
		/// </summary>
		public CellTableViewSettings CellTableViewSettings { get { return GetTypeIfPresent(StatisticsTableType.stt_segmentation) as CellTableViewSettings; } }

		/// <summary>
		/// Get the settings for the object count table
		/// </summary>
		public ObjectCountingTableViewSettings ObjectCountingTableViewSettings { get { return GetTypeIfPresent(StatisticsTableType.stt_count) as ObjectCountingTableViewSettings; } }

		/// <summary>
		/// Get the settings for the quant table
		/// </summary>
		public QuantTableViewSettings QuantTableViewSettings { get { return GetTypeIfPresent(StatisticsTableType.stt_quant) as QuantTableViewSettings; } }

		public ColocTableViewSettings ColocTableViewSettings { get { return GetTypeIfPresent( StatisticsTableType.stt_coloc ) as ColocTableViewSettings; } }
		#endregion

		#region Protected Overrides
		/// <summary>
		/// Builds the concrete settings class for a table type; every enum value that can reach
		/// this method needs a case here or it hits the ArgumentException.
		/// </summary>
		protected override TableViewTypeSettings MakeTypeSettings( StatisticsTableType type )
		{
			TableViewTypeSettings newTable;
			switch( type )
			{
			case StatisticsTableType.stt_class:
				newTable = new ClassTableViewSettings();
				break;
			case StatisticsTableType.stt_segmentation:
				newTable = new CellTableViewSettings();
				break;
			case StatisticsTableType.stt_score:
				// SharedSettings must already be set here, or this assignment throws; the score
				// entry and the shared object then refer to one ScoreViewSettings.
				SharedSettings.ScoreViewSettings = new ScoreViewSettings();
				newTable = SharedSettings.ScoreViewSettings;
				break;
			case StatisticsTableType.stt_count:
				newTable = new ObjectCountingTableViewSettings();
				break;
			case StatisticsTableType.stt_quant:
				newTable = new QuantTableViewSettings();
				break;
			case StatisticsTableType.stt_coloc:
				newTable = new ColocTableViewSettings();
				break;
			default:
				throw new ArgumentException( "Tried to make a TableViewSettings class for an unknown table type", @"type" );
			}
			// Every entry gets the same SharedSettings reference, so a change made through one
			// entry is seen by all of them.
			newTable.SharedSettings = this.SharedSettings;
			return newTable;
		}

		public override bool CompatibleWith( FieldVan van )
		{
			StatisticsTableType currentTypeID = CurrentType;
			// The current type, cast to int, must lie between 0 and 5; the && stops
			// CurrentSettings from being consulted for any other value.
			return ( (int)currentTypeID >= 0 && (int)currentTypeID <= 5 )
				&& CurrentSettings.CompatibleWith( van );
		}
		#endregion

		#region Protected Instance Properties
		/// <summary>
		/// Builds a new list on each call holding every declared enum value, ordered by underlying
		/// value as Enum.GetValues returns them.
		/// </summary>
		protected List<StatisticsTableType> TableViewTypes
		{
			get
			{
				var ret = new List<StatisticsTableType>();
				Array a = Enum.GetValues( typeof( StatisticsTableType ) );
				foreach( StatisticsTableType vc in a )
					ret.Add( vc );
				return ret;
			}
		}
		#endregion

		#region Public Instance Methods

		/// <summary>
		/// Make sure that all settings in our dictionary for known view types are actually present,
		/// so that all known settings participate when we serialize/deserialize via cookies
		/// </summary>
		public void MakeAllViewTypes()
		{
			// The returned settings are discarded.
			foreach( StatisticsTableType vt in TableViewTypes )
				GetForType( vt );
		}

		/// <summary>
		/// Only entries already in the dictionary are reached, so call MakeAllViewTypes first if
		/// every table type must be affected; null values are skipped.
		/// </summary>
		public void SelectAllFields()
		{
			foreach( var settings in m_settingsDictionary.Values )
			{
				if( settings == null )
					continue;
				settings.SelectAllFields();
			}
		}

		public void ShowTmaInformation( bool show )
		{
			foreach( var settings in m_settingsDictionary.Values )
			{
				if( settings == null )
					continue;
				settings.ShowTmaInformation = show;
			}
		}

		public void ShowAnnotationID( bool show )
		{
			foreach( var settings in m_settingsDictionary.Values )
			{
				if( settings == null )
					continue;
				settings.ShowAnnotationID = show;
			}
		}

		public void ShowSlideInformation( bool show )
		{
			foreach( var settings in m_settingsDictionary.Values )
			{
				if( settings == null )
					continue;
				settings.ShowSlideInformation = show;
			}
		}

		/// <summary>
		/// Every entry is given the same choices array, since InitializeCoordinateSpaceChoices
		/// stores it without copying; bad arguments throw at the first non-null entry, before any
		/// entry changes.
		/// </summary>
		public void InitializeCoordinateSpaces( CoordinateSpace[] choices, int selectedIndex )
		{
			foreach( var settings in m_settingsDictionary.Values )
			{
				if( settings == null )
					continue;
				settings.InitializeCoordinateSpaceChoices( choices, selectedIndex );
			}
		}
		
		public CoordinateSpace CoordinateSpace
		{
			get
			{
				// Reads the first non-null entry on the assumption that the setter below keeps all
				// entries in step.
				var setting = m_settingsDictionary.Values.FirstOrDefault( ( a ) => ( a != null ) );
				if( setting != null )
					return setting.CoordinateSpace;
				// An empty dictionary, or one holding only nulls, gives Undefined.
				return CoordinateSpace.Undefined;
			}
			set
			{
				// An entry that does not offer the value throws ArgumentException, and entries
				// already visited in this loop keep the new value.
				foreach( var settings in m_settingsDictionary.Values )
				{
					if( settings == null )
						continue;
					settings.CoordinateSpace = value;
				}
			}
		}
		
		public IReadOnlyList<CoordinateSpace> CoordinateSpacesAvailable
		{
			get
			{
				var setting = m_settingsDictionary.Values.FirstOrDefault( ( a ) => ( a != null ) );
				if( setting != null )
					return setting.CoordinateSpacesAvailable;
				// Gives null, not an empty list, when no entry is present.
				return null;
			}
		}
		
		public TableViewSettings CloneForNewRun()
		{
			// The copy goes through Serializer.DeepCopyOf and is cast back to this type.
			return (TableViewSettings)Serializer.DeepCopyOf( this );
		}
		#endregion

		#region Serialization Methods

		public virtual void Serialize( Serializer ser )
		{
			ser.Serialize( SERIALIZATION_VERSION, CommonStrings.SerializeVersionKey );
			ser.Serialize( SharedSettings, CommonStrings.SharedSettingsKey );
			// The whole dictionary is written, including any null values.
			ser.Serialize( m_settingsDictionary, CommonStrings.TableViewSettingsKey );
			ser.Serialize( CurrentType, CommonStrings.TableViewCurrentTypeKey );
		}

		public virtual void Deserialize( Serializer ser )
		{
			int version = ser.Deserialize<int>( CommonStrings.SerializeVersionKey );

			switch( version )
			{
			case SERIALIZATION_VERSION:
				SharedSettings = ser.Deserialize<SharedViewSettings>( CommonStrings.SharedSettingsKey );
				break;
			// Version 2 has no shared settings key, so SharedSettings keeps whatever value it had
			// before.
			case SERIALIZATION_VERSION - 1:
				break;
			case 1:
				throw new DeprecatedException( string.Format("Serialization version {0} is no longer supported", version) );
			default:
				throw new ArgumentOutOfRangeException( "serialization version", string.Format("Versionc {0} of {1} is unknown", version, GetType().Name) );
			}

			// The stored dictionary replaces the current one outright, so entries that are not in
			// the stream are dropped.
			m_settingsDictionary = ser.Deserialize<Dictionary<StatisticsTableType, TableViewTypeSettings>>( CommonStrings.TableViewSettingsKey );
			CurrentType = ser.Deserialize<StatisticsTableType>( CommonStrings.TableViewCurrentTypeKey );

			// Must run after the dictionary and current type are restored, because both were just
			// replaced.
			ConnectToInternalEvents( true );
		}
		#endregion
	}
}
