using System.Collections.Generic;
using System.Linq;

namespace Lego.Core
{
    public partial class ExperimentDesignLoadModel
    {
        /// <summary>
        /// Re-reads the studies under the archive root and the experiment designs of the selected
        /// study; a selected study that is gone falls back to the first one.
        /// </summary>
        public void UpdateStudiesAndExperiments()
        {
            m_studyExperimentDesignsNameToType = new Dictionary<string, ExperimentType>();
            UnusableExperiments = new List<string>();
            AvailableStudies = GetAvailableStudies();
            SelectedStudy = AvailableStudies.Contains(SelectedStudy) ? SelectedStudy : AvailableStudies.FirstOrDefault();
        }
    }
}
