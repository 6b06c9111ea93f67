/*
 * Validates a two-position PhenoCycler run made of per-sample validators, per-experiment waste
 * volumes and an optional notification email, exposing the first failure as ErrorMessage. Callers
 * register one SampleValidator per SampleCell with SetValidator, then pass settings and waste
 * through SetExperimentSettings. Reading ErrorMessage or IsValid reruns every check on each read,
 * so the result reflects the current state. Sample name changes from registered validators are
 * re-raised through SampleNameChangedEvent, and Email raises EmailChangedEvent when its value
 * changes.
 */
using Prinera.Fluidics;
using Lego.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;

namespace Lego.Core
{
	public class PhenoCyclerScanValidator
	{
		static public string INVALID_EMAIL = "Please enter a valid email, or leave the email blank.";
		public const string DUPLICATE_WELL_ERROR = "Sample 1 and Sample 2 experiments are not compatible. The same well cannot be used for both experiments.";
		public const string EXPERIMENT_WASTE_OVERSIZE = "Experiment waste amount is larger than waste bottle capacity.";
		public const string DUPLICATE_EXPERIMENT_ERROR = "Sample 1 and Sample 2 experiments are the same experiment file. Experiments must be unique to run at the same time.";
		public readonly string SOLO_EXPERIMENT_ERROR = $"Mix slides are not compatible with RNA experiments. The {LegoUtil.POSITION_1_NAME_LOWER} experiment is set to run RNA while the {LegoUtil.POSITION_1_NAME_LOWER} experiment is set to run DNA.";
		public readonly string MIX_EXPERIMENT_ERROR = $"Mix slides are not compatible with RNA experiments. The {LegoUtil.POSITION_2_NAME_LOWER} experiment is set to run DNA.";
		public event Action<string> EmailChangedEvent;
		public event Action<string> SampleNameChangedEvent;

		private List<SampleValidator> sampleValidators;
		/// <summary>
		/// Set to the full waste bottle capacity in the constructor and not changed elsewhere in
		/// this class, so the waste check compares against the bottle maximum.
		/// </summary>
		private double WasteAmountRemainingMl;

		/// <summary>
		/// Both cells are seeded with 0, so the summed total counts only experiments whose waste
		/// has been set.
		/// </summary>
		private Dictionary<SampleCell, double> ExperimentWasteAmounts { get; set; }

		public PhenoCyclerScanValidator()
		{
			WasteAmountRemainingMl = BottleUtils.WasteBottleMaxVolumeMl;
			sampleValidators = new List<SampleValidator>();
			ExperimentWasteAmounts = new Dictionary<SampleCell, double>()
				{ { SampleCell.Sample1, 0 },
				{ SampleCell.Sample2, 0 } };
		}

		public bool IsValid => string.IsNullOrEmpty(ErrorMessage);

		private string errorMessage;
		public string ErrorMessage
		{
			// Recomputes through Validate on every read; the errorMessage field holds the result
			// only until the next read.
			get { Validate(out errorMessage); return errorMessage; }
		}

		private string email;
		public string Email
		{
			get => email;
			set
			{
				// Events fire only on an actual change; String.Equals treats two nulls as equal,
				// so setting null twice raises nothing.
				if (!String.Equals(email, value))
				{
					email = value;
					EmailChangedEvent?.Invoke(email);
				}
			}
		}

		public void SetValidator(SampleValidator validator)
		{
			// Validators are appended without checking SampleId; GetValidator expects at most one
			// per cell, because SingleOrDefault throws when two match.
			sampleValidators.Add(validator);
			validator.SampleNameChangedEvent += ChildSampleNameChanged;
		}

		public SampleValidator GetValidator(SampleCell sampleId)
		{
			// Returns null when no validator is registered for the cell.
			return sampleValidators.SingleOrDefault(e => e.SampleId == sampleId);
		}

		public void SetExperimentSettings(SampleCell sampleId, SampleSettings settings, double wasteAmount)
		{
			// Overwrites any earlier amount for that cell, so setting an experiment again replaces
			// its waste rather than adding to it.
			ExperimentWasteAmounts[sampleId] = wasteAmount;
			// Requires a validator already registered for sampleId; otherwise GetValidator returns
			// null and this assignment throws.
			GetValidator(sampleId).Settings = settings;
		}

		private string ValidateEmail() 
		{
			try
			{
				var addr = new MailAddress(Email);
				return (addr.Address == Email) ? string.Empty : INVALID_EMAIL;
			}
			catch (FormatException)
			{
				return INVALID_EMAIL;
			}
		}

		private void ChildSampleNameChanged(string validatorName)
		{
			SampleNameChangedEvent?.Invoke(validatorName);
		}

        protected void Validate(out string errorMessage)
        {
            errorMessage = string.Empty;
            // The checks run in this order and the first non-empty message wins, so a
            // duplicate-experiment error hides a waste overflow; null and empty string both count
            // as passing.
            Func<string>[] checks = { ValidateTwoExperimentDifferenceType, 
                 ValidateMixConfiguration,
                 ValidateSoloExperiment,
                 ValidateTwoExperimentDifferenceFile,
                 ValidateTwoExperimentDifferenceWell,
                 ValidateExperimentWasteAmount 
                };
            foreach (var check in checks)
            {
                errorMessage = check();
                if (!string.IsNullOrEmpty(errorMessage)) return;
            }

            // Per-sample results are consulted only after the cross-sample checks pass: if every
            // sample is valid but none has an experiment loaded, the run is reported as missing an
            // experiment.
            if (sampleValidators.All(e => e.IsValid))
            {
                if (sampleValidators.All(e => !e.IsExperimentLoaded))
                {
                    errorMessage = SampleValidator.MISSING_EXPERIMENT;
                    return;
                }
            }
            else
                GetInvalidReason(out errorMessage);

            // The email is checked last and only when non-empty, so a blank email is accepted and
            // an email error appears only when everything else passes.
            if (string.IsNullOrEmpty(errorMessage))
            {
                if (!string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(ValidateEmail()))
                    errorMessage = INVALID_EMAIL;
            }
        }

		private void GetInvalidReason(out string errorMsg)
		{
			// Reached only when some validator is invalid, so FirstOrDefault finds one;
			// registration order decides which message is shown.
			errorMsg = sampleValidators.FirstOrDefault(e => !e.IsValid).ErrorMsg;
		}

		private bool IsMixConfiguration()
		{
			// "Mix" here means that both cells have an experiment loaded.
			return GetValidator(SampleCell.Sample1).IsExperimentLoaded && GetValidator(SampleCell.Sample2).IsExperimentLoaded;
		}

		private string ValidateSoloExperiment()
		{
			// Applies only when position 2 is loaded and position 1 is empty; that lone experiment
			// passes only if it is RNA12.
			if (GetValidator(SampleCell.Sample2).IsExperimentLoaded && !GetValidator(SampleCell.Sample1).IsExperimentLoaded)
			{
				return (GetValidator(SampleCell.Sample2).Settings.ExpDescription.XpdType == ExperimentType.RNA12) ? null : SOLO_EXPERIMENT_ERROR;
			}
			return null;
		}

		private string ValidateMixConfiguration()
		{
			if (!IsMixConfiguration())
				return null;

			var expType1 = GetValidator(SampleCell.Sample1).Settings.ExpDescription;
			var expType2 = GetValidator(SampleCell.Sample2).Settings.ExpDescription;

			// Both loaded experiments must share the same experiment type; any mismatch yields
			// MIX_EXPERIMENT_ERROR.
			return (expType1.XpdType == expType2.XpdType) ? null : MIX_EXPERIMENT_ERROR;
		}

		private string ValidateTwoExperimentDifferenceWell()
		{
			if (!IsMixConfiguration())
				return null;

			var wells1 = GetValidator(SampleCell.Sample1).Settings.ExpDescription.WellLocations;
			var wells2 = GetValidator(SampleCell.Sample2).Settings.ExpDescription.WellLocations;

			var intersect = wells1.Intersect(wells2);

			if (!intersect.Any())
				return null;

			// Lists at most three shared wells: if four overlap, the first three are joined with
			// commas and followed by "…".
			string formattedIntersect = (intersect.Count() > 3) ? string.Join(", ", intersect.Take(3)) + "…" : string.Join(", ", intersect);

			return "Wells " + formattedIntersect + " from both experiments are used by the same cell so are not compatible.";
		}

		private string ValidateExperimentWasteAmount()
		{
			// Sums the waste of both cells, e.g. 600 + 500 = 1100 mL fails unless at least 1100 mL
			// remains; an exact match still passes.
			double amount = ExperimentWasteAmounts.Values.Sum();

			return amount <= WasteAmountRemainingMl ? string.Empty : EXPERIMENT_WASTE_OVERSIZE;
		}

		private string ValidateTwoExperimentDifferenceFile()
		{
			var sample1Validator = GetValidator(SampleCell.Sample1);
			var sample2Validator = GetValidator(SampleCell.Sample2);
			// Skipped unless both positions have a study and a sample name; identical study and
			// sample name on both then count as the same experiment file.
			if (string.IsNullOrEmpty(sample1Validator?.Study) || string.IsNullOrEmpty(sample2Validator?.Study) || string.IsNullOrEmpty(sample1Validator?.SampleName) || string.IsNullOrEmpty(sample2Validator?.SampleName))
				return null;
			return (sample1Validator?.Study == sample2Validator?.Study && sample1Validator?.SampleName == sample2Validator?.SampleName) ? DUPLICATE_EXPERIMENT_ERROR : null;
		}

		private string ValidateTwoExperimentDifferenceType()
		{
			var sample1Validator = GetValidator(SampleCell.Sample1);
			var sample2Validator = GetValidator(SampleCell.Sample2);
			if (string.IsNullOrEmpty(sample1Validator?.Study) || string.IsNullOrEmpty(sample2Validator?.Study))
				return null;
			// Compares study plus experiment name rather than sample name and reuses
			// DUPLICATE_EXPERIMENT_ERROR; because it runs first, it reports before the file check.
			return (sample1Validator?.Study == sample2Validator?.Study && sample1Validator?.Settings.ExperimentName == sample2Validator?.Settings.ExperimentName) ? DUPLICATE_EXPERIMENT_ERROR : null;
		}

	}
}
