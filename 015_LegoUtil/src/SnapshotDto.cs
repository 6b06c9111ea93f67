/*
 * Holds the settings for one snapshot: file name, sequence number, study and whether a 3x3 grid is
 * used. Each is set once through a private setter in the constructor and is read-only afterwards.
 */
namespace Lego.Util
{
    public class SnapshotDto
    {
        private string fileName;
        /// <summary>
        /// Kept as a string, so any text is accepted without numeric checks.
        /// </summary>
        private string seqNum;
        private string study;
        private bool use3x3Grid;

        public SnapshotDto(string filename, string seqNum, string study, bool use3x3Grid)
        {
            SetFilename(filename);
            SetSequenceNumber(seqNum);
            SetStudy(study);
            SetUse3x3Grid(use3x3Grid);
        }

        public string Filename
        {
            get { return this.fileName; }
        }

        private void SetFilename(string filename)
        {
            this.fileName = filename;
        }

        public string SequenceNumber
        {
            get { return this.seqNum; }
        }

        private void SetSequenceNumber(string seqNum)
        {
            this.seqNum = seqNum;
        }

        public string Study
        {
            get { return this.study; }
        }

        private void SetStudy(string study)
        {
            this.study = study;
        }

        public bool Use3x3Grid
        {
            get { return this.use3x3Grid; }
        }

        private void SetUse3x3Grid(bool use3x3Grid)
        {
            this.use3x3Grid = use3x3Grid;
        }
    }
}
