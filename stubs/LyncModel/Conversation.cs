// Stand-in for Microsoft.Lync.Model.Conversation (conversations of the Lync / Skype for Business
// client SDK), which no registry serves. Without a running client no conversation ever starts.
using System.Collections.Generic;

namespace Microsoft.Lync.Model.Conversation
{
    public enum ModalityTypes
    {
        AudioVideo
    }

    /// <summary>
    /// Zero is a modality with no call in it.
    /// </summary>
    public enum ModalityState
    {
        Disconnected = 0
    }

    public enum ConversationProperty
    {
        CallerDisplayName
    }

    public class Modality
    {
        internal Modality()
        {
        }

        public ModalityState State { get; }
    }

    public class Conversation
    {
        internal Conversation()
        {
        }

        public IDictionary<ModalityTypes, Modality> Modalities { get; } = new Dictionary<ModalityTypes, Modality>();

        public IDictionary<ConversationProperty, object> Properties { get; } = new Dictionary<ConversationProperty, object>();
    }

    public class ConversationManagerEventArgs : EventArgs
    {
        internal ConversationManagerEventArgs()
        {
        }

        public Conversation Conversation { get; }
    }

    public class ConversationManager
    {
        internal ConversationManager()
        {
        }

        public event EventHandler<ConversationManagerEventArgs> ConversationAdded;
        public event EventHandler<ConversationManagerEventArgs> ConversationRemoved;
    }
}
