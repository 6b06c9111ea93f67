using System;
using Prinera.Fluidics;
using Lego.Acquisition;
using Scanner.Data;
using static Lego.Core.ProtocolHelpers;
using Lego.Data;
using FenteRia;
using Mango.Data;
using Cyvirel.ImageMath;
using Mango.Tiff;
using System.Runtime.CompilerServices;


namespace Lego.Core
{
	/// <summary>
	/// Validates the sample name entered on the Add/View Sample dialogs.
	/// </summary>
	public class SampleValidator : ScanValidatorBase
	{
		#region Public Members
		public static string MISSING_EXPERIMENT = "Need to add imaging cycles, and FISHscope settings or to load a template.";

		/// <summary>
		/// The validation message displayed when sample name is missing.
		/// </summary>
		public static string MISSING_SAMPLE_NAME = "Missing sample name";
		/// <summary>
		/// The validation message displayed when the sample name is invalid.
		/// </summary>
		public static string INVALID_SAMPLE_NAME = "Invalid sample name";

		/// <summary>
		/// Event used to indicate that the sample name has been changed.
		/// </summary>
		public event Action<string> SampleNameChangedEvent;

		/// <summary>
		/// The next scan number to assign to the sample.
		/// </summary>
		public override int ScanNumber => GenerateScanNumber(this.SampleName);
		#endregion
		#region Private members

		/// <summary>
		/// The SampleCell identifier (e.g. Sample1).
		/// </summary>
		public SampleCell SampleId { get; private set; }

		private SampleSettings _settings = null;
		#endregion

		/// <summary>
		/// Initializes an instance of the object with the specified experiment settings.
		/// </summary>
		/// <param name="sampleId">Lego SampleCell object</param>
		/// <param name="dataDirectory">the scanner data directory -> used to enumerate existing scan folders</param>
		public SampleValidator(string dataDirectory, SampleCell sampleId) : base(dataDirectory)
		{
			SampleId = sampleId;
		}

		/// <summary>
		/// For verifying existing readiness before proceeding with a run
		/// </summary>
		public SampleSettings Settings
		{
			get { return _settings; }
			set
			{
				_settings = value;
				// A null settings object clears Study, which makes Validate report no error.
				this.Study = (value != null) ? _settings.StudyName : String.Empty;

				// Subscribers receive null when the settings are cleared.
				SampleNameChangedEvent?.Invoke(_settings?.SampleName);
			}
		}

		/// <summary>
		/// Gets or sets the sample name.	
		/// </summary>
		public string SampleName 
		{
			get
			{
				return _settings?.SampleName;
			}
			set
			{
				// Throws NullReferenceException if Settings has not been assigned yet.
				_settings.SampleName = value;
				SampleNameChangedEvent?.Invoke(_settings?.SampleName);
			}
		}

		/// <summary>
		/// Indicates whether the experiment has been loaded or not.  Loads of both native
		/// and .ctx type file count as loading the experiment.  
		/// </summary>
		public bool IsExperimentLoaded => (this.Settings.ExpDescription != null);

		/// <summary>
		/// Validate the sample entered
		/// </summary>
		/// <param name="error">out param to capture the error</param>
		protected override void Validate(out string error)
		{
			// An empty Study yields an empty error, so no name check runs at all.
			if (String.IsNullOrEmpty(Study))
			{
				// for the sample dialog, if Study isn't valid, it means the SAVE SETTINGS button was clicked.  
				// Instead of showing an error, it should do nothing.
				error = String.Empty;
			}
			else
			{
				// The file-safe check runs only after the name is known to be present, so one
				// error is reported at a time.
				ValidateSampleName(out error);

				if (String.IsNullOrEmpty(error))
				{
					ValidateFileSafeName(SampleName, INVALID_SAMPLE_NAME, out error);
				}
			}
		}

		/// <summary>
		/// Validate that sample name is not missing.
		/// </summary>
		/// <param name="error"></param>
		private void ValidateSampleName(out string error)
		{
			error = string.Empty;

			if (string.IsNullOrEmpty(this.SampleName))
			{
				// The sample id prefix tells the user which of the two samples is missing its
				// name.
				error = $"{this.SampleId}: {MISSING_SAMPLE_NAME}";
			}
		}

		/// <summary>
		/// Tells the caller what scan number should be assigned to this sample.
		/// </summary>
		/// <returns></returns>
		public int GetScanNumber()
		{
			// Samples without a loaded experiment get scan number 0 instead of a generated one.
			if (this.Settings.ExpDescription != null)
			{
				// this is used to determine the scan extent for each sample.  Since the SAMPLE VALIDATION model is
				// used for both samples, they both need the scan number to look up the regions of interest in the
				// RoiList in the mask model
				return this.ScanNumber;
			}

			return 0;
		}
	}
}
