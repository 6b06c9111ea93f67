/*
 * Holds a protocol name and a study folder name, both fixed at construction.
 * ProtocolUtil.SaveProtocol joins them with the archive root and the protocol extension to form
 * the saved file's path.
 */
namespace Lego.Util
{
    public class SaveProtocolDto
    {
        private string protocolName;
        private string selectedStudy;

        public SaveProtocolDto(string name, string selectedStudy)
        {
            this.SetProtocolName(name);
            this.SetSelectedStudy(selectedStudy);
        }

        public string ProtocolName
        {
            get { return this.protocolName; }
        }

        private void SetProtocolName( string name )
        {
            this.protocolName = name;
        }

        public string SelectedStudy
        {
            get { return this.selectedStudy; }
        }

        private void SetSelectedStudy( string study )
        {
            this.selectedStudy = study;
        }
    }
}
