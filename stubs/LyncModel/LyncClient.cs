// Stand-in for Microsoft.Lync.Model (the Lync / Skype for Business client SDK), which no registry
// serves. The SDK talks to the client program running on the desktop; that program is not here, so
// GetClient reports that no client runs, as the SDK does then, and no client object is ever handed out.
using System.Collections.Generic;

namespace Microsoft.Lync.Model
{
    public enum ClientState
    {
        SignedIn
    }

    public enum ContactInformationType
    {
        Availability,
        Activity
    }

    public enum PublishableContactInformationType
    {
        Availability
    }

    /// <summary>
    /// Values lie in the availability bands the callers read: free below 6500, busy from 6500,
    /// away from 12500.
    /// </summary>
    public enum ContactAvailability
    {
        None = 0,
        Free = 3500,
        Busy = 6500,
        Away = 15500
    }

    public class ClientNotFoundException : Exception
    {
        public ClientNotFoundException(string message) : base(message)
        {
        }
    }

    public class LyncClient
    {
        private LyncClient()
        {
        }

        public static LyncClient GetClient()
        {
            throw new ClientNotFoundException("The Lync client is not running.");
        }

        public ClientState State { get; }

        public Self Self { get; } = new Self();

        public Conversation.ConversationManager ConversationManager { get; } = new Conversation.ConversationManager();
    }

    public class Self
    {
        internal Self()
        {
        }

        public Contact Contact { get; } = new Contact();

        public IAsyncResult BeginPublishContactInformation(IDictionary<PublishableContactInformationType, object> values,
            AsyncCallback callback, object state)
        {
            throw new ClientNotFoundException("The Lync client is not running.");
        }
    }

    public class Contact
    {
        internal Contact()
        {
        }

        public object GetContactInformation(ContactInformationType type)
        {
            throw new ClientNotFoundException("The Lync client is not running.");
        }
    }
}
