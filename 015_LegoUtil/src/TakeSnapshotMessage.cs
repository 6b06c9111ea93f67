/*
 * A CommunityToolkit request message carrying a SnapshotDto. The reply is a Task, so the sender
 * can await the work the recipient starts.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Lego.Util
{
    public class TakeSnapshotMessage : RequestMessage<Task>
    {
        private SnapshotDto dto;

        public TakeSnapshotMessage(SnapshotDto dto)
        {
            this.SetSnapshotDto(dto);
        }

        public SnapshotDto SnapshotDto
        {
            get { return this.dto; }
        }

        private void SetSnapshotDto(SnapshotDto dto)
        {
            this.dto = dto;
        }
    }
}
