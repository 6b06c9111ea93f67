/*
 * Sends one message to an address, with a subject and both plain-text and HTML bodies, returning a
 * bool.
 */
namespace Scanner.Data
{
    public interface ISendEmail
    {
        bool Send(string address, string subject, string plainContent, string htmlContent);
    }
}
