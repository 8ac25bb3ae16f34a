/*
 * Loads the message thread of one application and posts new messages through the cloud API.
 * ExecuteLoadItemsCommand rebuilds Items from the server, and AddMessage appends a sent message
 * locally. SendMessage posts one message without touching Items, so the caller pairs the last two
 * to show a message at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Common;
using static Dorvedor.CloudModels.Properties;
using Dorvedor.CloudModels;

namespace Dorvedor
{
    /// <summary>
    /// One chat bubble: the text, its direction and the avatar URL of its sender.
    /// </summary>
    public class ChatItem
    {
        public string Message;
        public ChatViewModel.MessageTypes Type;
        public string ImageURL;
    }

    public class ChatViewModel : BaseViewModel
    {
        private IViewListener ViewListener { get; set; }
        public ObservableCollection<ChatItem> Items { get; set; }
        /// <summary>
        /// Write-only: the landlord of the loaded chat is kept here, and nothing reads it back.
        /// </summary>
        public LandLord LandLordInfo { set => landLordInfo = value; }
        private LandLord landLordInfo;

        public enum MessageTypes
        {
            Sended,
            Received
        }

        public ChatViewModel(IViewListener viewListener)
        {
            Items = new ObservableCollection<ChatItem>();
            ViewListener = viewListener;
        }

        /// <summary>
        /// Items is cleared before result is checked, so a false result leaves it empty without
        /// calling OnFail; only exceptions are reported. A message counts as sent when its sender
        /// id equals UserInfo.id, and then it takes UserInfo.pic as its image; otherwise it takes
        /// the landlord's pic.
        /// </summary>
        public async Task ExecuteLoadItemsCommand(string applicationId, JWT UserInfo)
        {
            try
            {
                // The chat is addressed by the application id.
                this.Url = $"/chat/" + applicationId;
                var jsonResp = await CloudConnection.GetAsync(this, this.Url, "", URL.Headers);
                var resp = JsonConvert.DeserializeObject<Messages>(jsonResp);
                Items.Clear();
                if (resp.result)
                {
                    foreach (var msg in resp.value.chat.messages)
                    {
                        Items.Add(new ChatItem()
                        {
                            Message = msg.text,
                            Type = (msg.sender_id.oid == UserInfo.id ? MessageTypes.Sended : MessageTypes.Received),
                            ImageURL = (msg.sender_id.oid == UserInfo.id ? UserInfo.pic : resp.value.chat.landlord.pic)
                        });
                    }
                    LandLordInfo = resp.value.chat.landlord;
                }
            }
            catch (Exception e)
            {
                ViewListener.OnFail("Can't load messages");
            }
        }

        public void AddMessage(string message, string imageURL)
        {
            Items.Add(new ChatItem
            {
                Message = message,
                Type = MessageTypes.Sended,
                ImageURL = imageURL
            });
        }

        /// <summary>
        /// Not wrapped in a try, so network or parse exceptions reach the caller; a false result is
        /// reported through OnFail.
        /// </summary>
        public async Task SendMessage(string message, string applicationId)
        {
            Dictionary<string, string> messageItem = new Dictionary<string, string>
            {
                {"application_id",applicationId },
                { "text", message },
            };
            this.Url = $"/chat/message";
            var jsonResp = await CloudConnection.PostAsync(this, JsonConvert.SerializeObject(messageItem), Url, URL.Headers, false);
            var resp = JsonConvert.DeserializeObject<BaseCloudModel>(jsonResp);
            if (!resp.result)
            {
                ViewListener.OnFail("Message could not be send");
            }
        }



        public interface IViewListener
        {
            void OnFail(string message);
        }
    }
}
