/*
 * Reports whether a set of scan validators forms a valid carrier setup and, if not, gives one
 * error message. The constructor subscribes to four change events on each validator and re-raises
 * any of them as ValidationChangedEvent, so listeners re-read IsValid or ErrorMessage. Nothing is
 * cached: each read of either property re-runs every check over the stored validators.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lego.Core
{
    /// <summary>
    /// Class to validate all the scan validators are in a valid state.
    /// </summary>
    public class CarrierValidator
    {
        private readonly IEnumerable<ScanValidator> _scanValidators;

        public event Action ValidationChangedEvent;

        /// <summary>
        /// Valid exactly when GetErrorMessage returns the empty string, so each read runs every
        /// check again.
        /// </summary>
        public bool IsValid => string.IsNullOrEmpty(this.ErrorMessage);

        public string ErrorMessage => this.GetErrorMessage();

        public CarrierValidator(IEnumerable<ScanValidator> scanValidators)
        {
            _scanValidators = scanValidators;
            foreach (var validator in scanValidators)
            {
                validator.TaskChangedEvent += OnPropertyChanged;
                validator.StudyChangedEvent += OnPropertyChanged;
                validator.ProtocolChangedEvent += OnPropertyChanged;
                validator.SlideIDChangedEvent += OnPropertyChanged;
            }
        }

        /// <summary>
        /// Overload for events that carry a TaskType. It forwards to the object overload so that
        /// all four subscriptions end in the same notification.
        /// </summary>
        private void OnPropertyChanged(Scanner.Data.TaskType e)
        {
            OnPropertyChanged((object)e);
        }

        private void OnPropertyChanged(object e)
        {
            this.ValidationChangedEvent?.Invoke();
        }

        private string GetErrorMessage()
        {
            var message = string.Empty;
            // The checks run in order and the first failure wins. A per-validator field error
            // hides the study and slide ID checks.
            if (!_scanValidators.All(e => e.IsValid))
                return "One or more carriers have invalid fields.";

            // All is true on an empty sequence, so an empty set of validators passes the first
            // check and gets this message.
            if (_scanValidators.All(e => e.Task == Scanner.Data.TaskType.CarrierImaging))
                return "Study fields must be specified for all carriers.";

            if (HasStudiesWithInvalidSlideIDAssignments)
                return "Every Slide ID in a study needs to be unique. Some of your slide IDs are duplicates";

            return message;
        }

        private bool HasStudiesWithInvalidSlideIDAssignments
        {
            get
            {
                // Validators with no study are skipped, and empty slide IDs are ignored. Example:
                // study "A" with IDs "1", "1" and "" gives slides ["1","1"], so Count 2 differs
                // from Distinct 1 and the result is true. Study names and IDs are compared
                // case-sensitively.
                return _scanValidators
                    .Where(e => !string.IsNullOrEmpty(e.Study))
                    .GroupBy(e => e.Study)
                    .Select(e => new { Study = e.Key, Slides = e.Select(v => v.SlideID).Where(id => !string.IsNullOrEmpty(id)) })
                    .Any(e => e.Slides.Count() != e.Slides.Distinct().Count());
            }
        }
    }
}
