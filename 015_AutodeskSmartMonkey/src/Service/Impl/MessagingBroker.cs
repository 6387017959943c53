/*
 * Turns push notifications for the signed-in user into a table of per-MessageType flags that other
 * code polls. The single instance loads the notification config and initialises the receiver, and
 * the Inited flag is also what reports push as enabled. Start subscribes the user's channel with
 * OnMessage. Each incoming package is cut out of the raw text, deserialised into Head and Payload,
 * and its Head is parsed into a MessageType whose flag, plus any related flags, is latched on.
 * Callers read flags with IsFlagOn and reset them with TurnOffFlag. Stop clears every flag and
 * resets Inited.
 */
using SmartMonkey.Messaging;
using SmartMonkey.Messaging.Not;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.SDK;
using Autodesk.SmartMonkey.SDK.Model;
using Autodesk.SmartMonkey.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace Autodesk.SmartMonkey.Service.Impl
{
    public class PackagedMessage
    {
        public string Head { get; set; }
        public string Payload { get; set; }
    };

    public class MessagingBroker
    {
        /// <summary>
        /// Shared by all callers. It becomes true only after a config has been loaded and passed to
        /// the receiver.
        /// </summary>
        private static bool Inited = false;
        private static readonly ConcurrentDictionary<MessageType, bool> flagDict = new ConcurrentDictionary<MessageType, bool>();
        private static readonly IMessageReceiver receiver = new NotReceiver();
        /// <summary>
        /// Static initialisers run in textual order, and the constructor calls Init, which uses
        /// receiver. For that reason receiver must be declared above this line.
        /// </summary>
        private static readonly MessagingBroker broker = new MessagingBroker();

        private MessagingBroker()
        {
            //first touch
            Init();
        }

        public static MessagingBroker Instance()
        {
            return broker;
        }

        public bool Start()
        {
            // Init runs again here, so a config that came back null at construction can still load
            // on a later Start.
            Init();

            if (!IsPushNotificationEnabled())
            {
                return false;
            }

            // subscribe a channel, the channel name contains userid 
            string userId = UserService.GetCurrentUserId();
            if (string.IsNullOrEmpty(userId))
            {
                return false;
            }

            return receiver.Subscribe(userId, OnMessage);
        }
        
        public bool Stop()
        {
            if (!IsPushNotificationEnabled())
            {
                return false;
            }

            // Flags are cleared even when there is no current user and the method returns false.
            flagDict.Clear();

            // Unsubscribe a channel, the channel name contains userid 
            string userId = UserService.GetCurrentUserId();
            if (string.IsNullOrEmpty(userId))
            {
                return false;
            }

            // Resetting Inited makes the next Start fetch the config again.
            Inited = false;
            return receiver.Unsubscribe(userId);
        }

        private void Init()
        {
            if (Inited)
            {
                return;
            }

            INotPropsClient notPropsClient = ServiceClientFacade.GetNotPropsClient();
            NotProps props = notPropsClient.GetNotConfig();
            // A null config leaves Inited false, so Start returns false without subscribing.
            if (props != null)
            {
                var configs = new Dictionary<string, string>
                {   
                    { "Notifications_Server_Base_Uri", props.BaseUri},
                    { "Subscribe_Key", props.SubscribeKey},
                    { "Subscribe_Cipher_Key", props.SubscribeCipher },
                    { "OAuth_Provider", "SmartMonkey.Common.Security.MonkeyOAuthProvider" },
                };

                if (!string.IsNullOrEmpty(props.ChannelNamespace)) 
                {
                    // This key is added only when the namespace is non-empty.
                    configs.Add("Channel_Namespace", props.ChannelNamespace);
                }

                receiver.Init(configs);
                Inited = true;
            }
        }

        private void OnMessage(string msgPackage)
        {
            PackagedMessage packageMsg = Decode(msgPackage);
            if (packageMsg == null
                || string.IsNullOrEmpty(packageMsg.Head)
                || string.IsNullOrEmpty(packageMsg.Payload))
            {
                return;
            }

            // chat & notification is special, we are not able to distinguish active or not. 
            MessageType messageType;
            // A head that matches no MessageType name is dropped silently. TryParse is
            // case-sensitive.
            if (!Enum.TryParse(packageMsg.Head, out messageType))
            {
                return;
            }

            // adding explicit message type handling, to avoid constantly refreshing (for features/databases/models/projects)
            switch (messageType)
            {
                // Some types also raise related flags. For example, Head "ACTIVITY" sets
                // ACTIVITY_ACTIVE_MODEL, ACTIVITY_ACTIVE_PROJECT and then ACTIVITY itself.
                case MessageType.CHAT:
                    TurnOnFlag(MessageType.NOTIFICATION);
                    break;
                case MessageType.ACTIVITY:
                    TurnOnFlag(MessageType.ACTIVITY_ACTIVE_MODEL);
                    TurnOnFlag(MessageType.ACTIVITY_ACTIVE_PROJECT);
                    break;
                default:
                        break;
            }

            TurnOnFlag(messageType);
        }

        public static void TurnOnFlag(MessageType msgType)
        {
            // Both the add and the update path write true, so the flag stays latched until
            // TurnOffFlag is called.
            flagDict.AddOrUpdate(msgType, true,
                            (key, oldValue) =>
                            {
                                return true;
                            });
        }

        public static void TurnOffFlag(MessageType msgType)
        {
            flagDict.AddOrUpdate(msgType, false,
                            (key, oldValue) =>
                            {
                                return false;
                            });
        }

        public static bool IsFlagOn(MessageType msgType)
        {
            // Reading an unseen type inserts a false entry for it.
            return flagDict.GetOrAdd(msgType, false);
        }

        private PackagedMessage Decode(string msg)
        {
            if (string.IsNullOrEmpty(msg) || string.IsNullOrEmpty(msg.Trim()))
            {
                return null;
            }

            // Takes the text after "message":[ (11 characters) up to the next ],. For example,
            // {"message":[{"Head":"CHAT","Payload":"e30="}],...} yields the single object
            // {"Head":"CHAT","Payload":"e30="}. That object must hold string values only to fit
            // the dictionary.
            int start = msg.IndexOf("\"message\":[") + 11;
            string tmpMsg = msg.Substring(start);

            int end = tmpMsg.IndexOf("],");
            tmpMsg = tmpMsg.Substring(0, end);

            Dictionary<string, string> dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(tmpMsg);
            if (dict == null)
            {
                return null;
            }

            if (dict.ContainsKey("Head") && dict.ContainsKey("Payload"))
            {
                // Only the Payload is Base64-decoded; in the example, "e30=" becomes "{}". Head is
                // kept as sent.
                return new PackagedMessage { Head = dict["Head"], Payload = Base64Decode(dict["Payload"]) };
            }

            return null;
        }

        /*
        * format msg "head"like: {'Head' : 'NOTIFICATION' , 'Payload' : '{ --some json string---}'} 
        * 'Payload' jsonMsg is Base64 Encoded
        */
        private string Encode(MessageType msgType, string jsonMsg)
        {
            string payload = Base64Encode(jsonMsg);
            var message = new PackagedMessage { Head = msgType.ToString(), Payload = payload };

            var packagedMessage = JsonUtilities.ObjToJson<PackagedMessage>(message);
            // Base64 text contains no double quotes, so only the JSON delimiters are swapped for
            // single quotes.
            var encodedMessage = packagedMessage.Replace("\"", "'");
            return encodedMessage;
        }

        public static string Base64Encode(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                // Null or empty input comes back unchanged.
                return str;
            }
            try
            {
                Encoding encoding = Encoding.GetEncoding("UTF-8");
                return Convert.ToBase64String(encoding.GetBytes(str));
            }
            catch (Exception)
            {
                // On any failure the input is returned as-is, so callers cannot tell encoded text
                // from raw text.
                return str;
            }
        }

        public static string Base64Decode(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            try
            {
                var bytes = Convert.FromBase64String(str);
                Encoding encoding = Encoding.GetEncoding("UTF-8");
                return encoding.GetString(bytes);
            }
            catch (Exception)
            {
                // Invalid Base64 comes back unchanged. For example, "abc", whose length is not a
                // multiple of 4, returns "abc", and Decode then carries that raw text as the
                // payload.
                return str;
            }
        }
        
        public static bool IsPushNotificationEnabled()
        {
            // This reports only that the config was loaded, not that a channel subscription
            // succeeded.
            return Inited;
        }
    }
}
