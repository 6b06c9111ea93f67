/*
 * A CommunityToolkit request message carrying a dialog type, message and title. A recipient can
 * show the dialog and reply with a ResponseFromUser; reading Response when no recipient replied
 * throws InvalidOperationException.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Lego.Util
{
    public class RequestResponseFromUserMessage : RequestMessage<ResponseFromUser>
    {
        private string message;
        private string title;
        private DialogType dlgType;

        public RequestResponseFromUserMessage( DialogType dlgType, string msg, string title)
        {
            SetMessage( msg );
            SetTitle( title );
            DialogType = dlgType;
        }

        public string Message
        {
            get { return this.message; }
        }

        private void SetMessage( string msg )
        {
            this.message = msg;
        }
        public string Title
        {
            get { return this.title; }
        }

        private void SetTitle( string title )
        {
            this.title = title;
        }

        /// <summary>
        /// Unlike Message and Title, DialogType has a public setter, so it can change after
        /// construction.
        /// </summary>
        public DialogType DialogType
        {
            get { return this.dlgType; }
            set { this.dlgType = value; }
        }
    }
}
