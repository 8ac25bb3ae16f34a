/*
 * Reply model for a single chat: value holds the chat's landlord and its messages, each with an
 * id, a sender id, text and a creation time.
 */
using Common;
using System.Collections.Generic;

namespace Dorvedor.CloudModels
{
    public class Messages : BaseCloudModel
    {
        public MessageValue value;
    }

    public class MessageValue
    {
        public ChatInfo chat;
    }

    public class ChatInfo
    {
        public List<MessageInfo> messages;
        public Properties.LandLord landlord;
    }

    public class MessageInfo
    {
        public Properties.BaseId _id;
        public Properties.BaseId sender_id;
        public string text;
        public Properties.BirthdateBase created_at;
    }
}
