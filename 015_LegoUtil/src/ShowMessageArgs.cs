/*
 * Event arguments pairing a message-box kind with a MessageForUserDto; Message and Title read
 * through to that DTO on each access.
 */
using System;

namespace Lego.Util
{
    public class ShowMessageArgs : EventArgs
    {
        /// <summary>
        /// Values are explicit, 0 to 4, so stored or cast numbers keep their meaning if members are
        /// reordered.
        /// </summary>
        public enum MessageBoxTypeEnum
        {
            YesNo = 0,
            Ok = 1,
            OKCancel = 2,
            Info = 3,
            Error = 4
        }

        private MessageForUserDto messageDTO;

        public ShowMessageArgs(ShowMessageArgs.MessageBoxTypeEnum type, MessageForUserDto messageDTO)
        {
            SetMessageBoxType(type);
            // A null DTO is accepted here, but Message and Title then throw
            // NullReferenceException.
            this.messageDTO = messageDTO;
        }

        // public properties getter and setters
        private MessageBoxTypeEnum messageBoxType;

        public MessageBoxTypeEnum MessageBoxType
        {
            get { return this.messageBoxType; }
        }

        private void SetMessageBoxType(MessageBoxTypeEnum messageBoxType)
        {
            this.messageBoxType = messageBoxType;
        }

        public string Message
        {
            //getter only, no setter
            get { return this.messageDTO.Message; }
        }

        public string Title
        {
            //getter only, no setter
            get { return this.messageDTO.Title; }
        }
    }
}
