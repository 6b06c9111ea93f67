/*
 * Holds the email, sample name and experiment path entered for a scan. Changes to the email and
 * sample name raise events. Validate reports the first problem found: a missing experiment, then a
 * missing sample name, then a malformed email. If none of these applies, it checks the sample name
 * with the base class's file-safe name check.
 */
using System;
using System.Net.Mail;
using Lego.Acquisition;
using Scanner.Data;

namespace Lego.Core
{
    public class CodexScanValidator :  ScanValidatorBase
    {
        private string _expPath;
        private string _sampleName;
        private string _email;

        public static string MISSING_EXPERIMENT = AppResources.Instance.MissingExperiment;
        public static string MISSING_SAMPLE_NAME = AppResources.Instance.MissingSampleName;
        public static string INVALID_SAMPLE_NAME = AppResources.Instance.InvalidSampleName;
        public static string INVALID_EMAIL = AppResources.Instance.InvalidEmail;
       
        public CodexScanValidator(string dataDirectory) : base(dataDirectory) { }

        public event Action<string> EmailChangedEvent;
        public event Action<string> SampleNameChangedEvent;

        /// <summary>
        /// The scan number is derived from the current SampleName on every read.
        /// </summary>
        public override int ScanNumber { get => GenerateScanNumber(SampleName);}

        public string ExperimentPath
        {
            get => _expPath;
            set
            {
                // Assigning the same value again does nothing; unlike the other two setters, this
                // one raises no event.
                if (!string.Equals(_expPath, value))
                {
                    _expPath = value;
                }
            }
        }

        public string SampleName
        {
            get => _sampleName;
            set
            {
                if (!string.Equals(_sampleName, value))
                {
                    _sampleName = value;
                    SampleNameChangedEvent?.Invoke(_sampleName);
                }
            }
        }

        public string Email
        {
            get => _email;
            set
            {
                if (!string.Equals(_email, value))
                {
                    _email = value;
                    EmailChangedEvent?.Invoke(_email);
                }
            }
        }

        protected override void Validate(out string error)
        {
            ValidateEmailSample(out error);
            // The file-safe name check runs only when the required-field checks passed.
            if (string.IsNullOrEmpty(error))
            {
                ValidateFileSafeName(SampleName, INVALID_SAMPLE_NAME, out error);
            }
           
        }

        private void ValidateEmailSample(out string error)
        {
            error = string.Empty;

            // An empty email is allowed; only a non-empty one is parsed.
            if (!string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(TestEmailIsValid()))
            {
                error = INVALID_EMAIL;
            }

            // Later checks overwrite earlier ones, so a missing Study hides a missing sample name,
            // which in turn hides an invalid email.
            if (string.IsNullOrEmpty(SampleName))
            {
                error = MISSING_SAMPLE_NAME;
            }

            if (string.IsNullOrEmpty(Study))
            {
                error = MISSING_EXPERIMENT;
            }
        }

        private string TestEmailIsValid()
        {
            string result;
            try
            {
                var _ = new MailAddress(Email);
                result = _.Address == Email ? string.Empty : INVALID_EMAIL;
            }
            catch (FormatException)
            {
                result = INVALID_EMAIL;
            }

            return result;
        }
    }
}
