/*
 * Saves a protocol as ArchiveRoot/study/name plus the protocol extension. It first sets the
 * protocol's name and turns an unset Opal kit type into FourColor. It then records the study
 * folder as the last selected study, but only if that folder exists under the archive root.
 */
using FenteRia;
using Scanner.Data;
using System.IO;

namespace Lego.Util
{
    public static class ProtocolUtil
    {
        public static void SaveProtocol(SaveProtocolDto spo, Protocol protocol)
        {
            string protocolFile = Path.Combine(ConfigHelperBase.ArchiveRoot, spo.SelectedStudy, spo.ProtocolName + ConfigHelperBase.ProtocolExtension);

            protocol.Name = spo.ProtocolName;
            if (protocol.OpalKitType == OpalKitType.NOT_SET)
                protocol.OpalKitType = OpalKitType.FourColor;
            protocol.Save(protocolFile);
            Log.TraceInformation("Saved protocol: " + protocolFile + " to ");

            UpdateLastStudyFolder(protocolFile, protocol);
        }

        /// <summary>
        /// Does nothing for a null protocol. Otherwise it takes the name of the file's parent
        /// folder and stores it only when that folder exists directly under ArchiveRoot.
        /// </summary>
        public static void UpdateLastStudyFolder(string protocolFile, Protocol protocol)
        {
            if (protocol == null)
                return;

            // make sure that the protocol is valid folder
            string study_folder = Path.GetFileName(Path.GetDirectoryName(protocolFile));
            if (!string.IsNullOrEmpty(study_folder))
            {
                if (Directory.Exists(Path.Combine(ConfigHelperBase.ArchiveRoot, study_folder)))
                    ConfigHelperBase.LastSelectedStudy = study_folder;
            }
        }
    }
}
