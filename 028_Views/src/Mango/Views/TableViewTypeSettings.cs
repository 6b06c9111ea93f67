/*
 * Abstract base for one table's view settings: three display flags, a coordinate space held as an
 * array of choices plus an index, and a reference to the shared settings. The property setters
 * raise ViewSettingsChangedEvent only when a value really changes, and subclasses can reuse the
 * same pattern through ProcessSetBoolean. SameAs and CopyFrom compare and copy these common
 * fields. Serialize writes the newest fields first, and Deserialize enters a chain of version
 * cases so that an older stream reads only the fields it contains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;
using Mango.Data;
using Mango.Serialization;

namespace Mango.Views
{
	[MangoSerialization( SerializeAs = "TableViewTypeSettings" )]
	public abstract class TableViewTypeSettings : IViewSettings, IDisposable, IMangoSerializable
	{
		/// <summary>
		/// Each version adds one field to the chain in Deserialize: 2 the TMA flag, 3 shared
		/// settings, 4 slide info, 5 coordinate spaces, 6 annotation ID.
		/// </summary>
		private const int SERIALIZATION_VERSION = 6;

		private bool showTmaInformation = false;
		private bool showSlideInformation = false;
		private bool showAnnotationID = false;
		private int coordinateSpaceIndex = 0;
		/// <summary>
		/// The single Undefined default and the index 0 above let CoordinateSpace be read before
		/// InitializeCoordinateSpaceChoices is called.
		/// </summary>
		private CoordinateSpace[] coordinateSpacesAvailable = { CoordinateSpace.Undefined };
		private SharedViewSettings sharedSettings;
		
		public SharedViewSettings SharedSettings
		{
			get { return sharedSettings; }
			set { sharedSettings = value; }
		}

		public bool ShowTmaInformation
		{
			get { return showTmaInformation; }
			set
			{
				if( value != ShowTmaInformation )
				{
					showTmaInformation = value;
					SendViewSettingsChanged( this, ViewChangeInfo.evci_TableSettingsChangedOmnibus );
				}
			}
		}

		public bool ShowSlideInformation
		{
			get { return showSlideInformation; }
			set
			{
				if( value != ShowSlideInformation )
				{
					showSlideInformation = value;
					SendViewSettingsChanged( this, ViewChangeInfo.evci_TableSettingsChangedOmnibus );
				}
			}
		}

		public bool ShowAnnotationID
		{
			get { return showAnnotationID; }
			set
			{
				if( value != ShowAnnotationID )
				{
					showAnnotationID = value;
					SendViewSettingsChanged( this, ViewChangeInfo.evci_TableSettingsChangedOmnibus );
				}
			}
		}

		/// <summary>
		/// Returns a new list each time, so callers cannot change the internal array through it.
		/// </summary>
		public IReadOnlyList<CoordinateSpace> CoordinateSpacesAvailable { get { return coordinateSpacesAvailable.ToList(); } }

		public CoordinateSpace CoordinateSpace
		{
			// Relies on the index being inside the array; an index restored by Deserialize is not
			// checked here.
			get { return coordinateSpacesAvailable[coordinateSpaceIndex]; }
			set
			{
				// Assigning the current value does nothing and raises no event.
				if( this.CoordinateSpace != value )
				{
					if( coordinateSpacesAvailable.Contains( value ) )
					{
						// If choices repeat, the index of the first match is kept.
						coordinateSpaceIndex = coordinateSpacesAvailable.FindIndex( ( a ) => ( a == value ) );
						SendViewSettingsChanged( this, ViewChangeInfo.evci_CoordSpaceChanged );
					}
					else
						throw new ArgumentException( string.Format( "CoordinateSpace {0} is not available for this table; available spaces are {1}", value, string.Join( ", ", coordinateSpacesAvailable ) ) );
				}
			}
		}

		public abstract void SelectAllFields();
		public abstract bool CompatibleWith( FieldVan data );

		public event ViewSettingsChangedHandler ViewSettingsChangedEvent;
		
		/// <summary>
		/// SharedSettings is not part of the comparison, and the available spaces must match in the
		/// same order.
		/// </summary>
		public virtual bool SameAs( TableViewTypeSettings rhs )
		{
			if( this == rhs )
				return true;
			if( rhs == null )
				return false;
			return ShowTmaInformation == rhs.ShowTmaInformation
				&& ShowSlideInformation == rhs.ShowSlideInformation
				&& CoordinateSpacesAvailable.SequenceEqual( rhs.CoordinateSpacesAvailable )
				&& CoordinateSpace == rhs.CoordinateSpace
				&& ShowAnnotationID == rhs.ShowAnnotationID
				;
		}
		
		/// <summary>
		/// Copies only the base fields, not SharedSettings, and raises no event; the array is
		/// cloned so the two objects do not share it, and a null rhs throws.
		/// </summary>
		public virtual void CopyFrom( TableViewTypeSettings rhs )
		{
			if( this == rhs )
				return;
			showTmaInformation = rhs.ShowTmaInformation;
			showSlideInformation = rhs.ShowSlideInformation;
			this.coordinateSpacesAvailable = ( rhs.coordinateSpacesAvailable.Clone() as CoordinateSpace[] );
			this.coordinateSpaceIndex = rhs.coordinateSpaceIndex;
			showAnnotationID = rhs.showAnnotationID;
		}

		protected void SendViewSettingsChanged( object sender, ViewChangeInfo changeType )
		{
			if( ViewSettingsChangedEvent != null )
				ViewSettingsChangedEvent( sender, changeType );
		}
		
		public virtual void Dispose()
		{
		}

		public TableViewTypeSettings()
		{
		}

		/// <summary>
		/// For three choices, indexes 0 to 2 are accepted and 3 is rejected; the array is kept by
		/// reference and no change event is raised.
		/// </summary>
		public void InitializeCoordinateSpaceChoices( CoordinateSpace[] choices, int selectedIndex )
		{
				if( choices == null || choices.Length < 1 )
					throw new ArgumentException( "The choices specified aren't valid" );
				else if ((selectedIndex<0)||(choices.Length <= selectedIndex))
					throw new ArgumentException( "The selected index specified aren't valid" );
				this.coordinateSpacesAvailable = choices;
				this.coordinateSpaceIndex = selectedIndex;
		}


		/// <summary>
		/// Passing the field by ref lets a subclass route its own backing field through the
		/// compare, assign and notify steps.
		/// </summary>
		protected void ProcessSetBoolean( ref bool memberBoolean, bool value, ViewChangeInfo changeType )
		{
			if( memberBoolean != value )
			{
				memberBoolean = value;
				SendViewSettingsChanged( this, changeType );
			}
		}

		#region Serialization Methods

		public virtual void Serialize( Serializer ser )
		{
			// Fields are written from newest to oldest, matching the order of the version cases in
			// Deserialize.
			ser.Serialize( SERIALIZATION_VERSION, CommonStrings.SerializeVersionKey );
			ser.Serialize( showAnnotationID, CommonStrings.ShowAnnotationID );
			ser.Serialize( coordinateSpacesAvailable, CommonStrings.CoordinateSpacesAvailable );
			ser.Serialize( coordinateSpaceIndex, CommonStrings.CoordinateSpaceIndex );
			ser.Serialize( showSlideInformation, CommonStrings.TableShowSlideInfo );
			ser.Serialize( SharedSettings, CommonStrings.SharedSettingsKey );
			ser.Serialize( showTmaInformation, CommonStrings.TableShowTmaInfo );
		}

		public virtual void Deserialize( Serializer ser )
		{
			int version = ser.Deserialize<int>( CommonStrings.SerializeVersionKey );

			switch( version )
			{
			// Each case jumps to the next older one, so version 6 reads every field, while version
			// 4, for example, starts at slide info and leaves annotation ID and the coordinate
			// spaces at their defaults.
			case SERIALIZATION_VERSION:
				showAnnotationID = ser.Deserialize<bool>( CommonStrings.ShowAnnotationID );
				goto case 5;
			case 5:
				this.coordinateSpacesAvailable = ser.Deserialize<CoordinateSpace[]>( CommonStrings.CoordinateSpacesAvailable );
				this.coordinateSpaceIndex = ser.Deserialize<int>( CommonStrings.CoordinateSpaceIndex );
				goto case 4;
			case 4:
				showSlideInformation = ser.Deserialize<bool>( CommonStrings.TableShowSlideInfo );
				goto case 3;
			case 3:
				SharedSettings = ser.Deserialize<SharedViewSettings>( CommonStrings.SharedSettingsKey );
				goto case 2;
			case 2: //fall through
			case 1: //fall through
				// A version 1 stream has no TMA key, so the flag is set to false without reading;
				// version 2 and later read it.
				showTmaInformation = (version < 2) ? false : ser.Deserialize<bool>( CommonStrings.TableShowTmaInfo );
				break;
			default:
				throw new ArgumentOutOfRangeException( "serialization version", string.Format("Versionc {0} of {1} is unknown", version, GetType().Name) );
			}
		}
		#endregion
	}
}
