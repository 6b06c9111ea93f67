/*
 * Holds a message text and a title for the user; both are set once in the constructor through
 * private setters, stored as given (null included), and read-only afterwards.
 */
namespace Lego.Util
{
    public class MessageForUserDto
    {
        private string message;
        private string title;

        public MessageForUserDto(string msg, string title)
        {
            SetMessage(msg);
            SetTitle(title);
        }

        public string Message
        {
            get { return this.message; }
        }

        private void SetMessage(string msg)
        {
            this.message = msg;
        }
        public string Title
        {
            get { return this.title; }
        }

        private void SetTitle(string title)
        {
            this.title = title;
        }
    }
}
