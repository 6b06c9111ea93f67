using System;

namespace FenteRia
{
    /// <summary>An object whose events can be held back while a <see cref="SuppressEvents"/> scope is open.</summary>
    public interface SuppressEventsClient
    {
        SuppressEventsToken SuppressEvents { get; set; }
    }

    /// <summary>Set on a client while its events are suppressed; reads as true then, false when null.</summary>
    public class SuppressEventsToken
    {
        public static implicit operator bool(SuppressEventsToken token)
        {
            return token != null;
        }
    }

    /// <summary>Suppresses a client's events until disposed, then restores the token it had before.</summary>
    public sealed class SuppressEvents : IDisposable
    {
        private readonly SuppressEventsClient client;
        private readonly SuppressEventsToken previous;
        private bool disposed;

        public SuppressEvents(SuppressEventsClient client)
        {
            this.client = client;
            previous = client.SuppressEvents;
            client.SuppressEvents = new SuppressEventsToken();
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            client.SuppressEvents = previous;
        }
    }
}
