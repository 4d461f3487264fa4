using System;
using Telegram.Bot;

using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;

namespace Telegram
{
    public class BotMessage
    {
        Telegram.Bot.Types.Message RawMessage;
        CallbackQuery RawCallback;

        public BotMessage(Message raw) { RawMessage = raw; }
        /// <summary>
        /// For a callback, every message property reads the message the button was attached to.
        /// That message may be absent, and then those properties throw.
        /// </summary>
        public BotMessage(CallbackQuery callbackQuery) { 
            RawCallback = callbackQuery;
            RawMessage = callbackQuery.Message;
        }

        public long ChatId { get { return RawMessage.Chat.Id; } }
        /// <summary>
        /// Username can be null for users who have none. From can also be missing, and then this
        /// property throws.
        /// </summary>
        public string From { get { return RawMessage.From.Username; } }
        public string FromId { get { return RawMessage.From.Id.ToString(); } }
        public string FromLastName { get { return RawMessage.From.LastName; } }
        public string FromFirstName { get { return RawMessage.From.FirstName; } }
        public int Id { get { return RawMessage.MessageId; } }
        public BotMessage ReplyToMessage { 
            get {
                if(RawMessage.ReplyToMessage == null) { return null; }
                return new BotMessage(RawMessage.ReplyToMessage);
            }
         }
        public bool IsReplyToMessage { get { return RawMessage.ReplyToMessage != null; } }
        /// <summary>
        /// Never null, so callers can match on Text without checking.
        /// </summary>
        public string Text { get { return RawMessage.Text ?? ""; } }
        public string Type { get { return RawMessage.Type.ToString(); } }
        public bool IsDocument { get { return RawMessage.Type == Telegram.Bot.Types.Enums.MessageType.Document; } }
        public bool IsPhoto { get { return RawMessage.Type == Telegram.Bot.Types.Enums.MessageType.Photo; } }
        public bool IsVoice { get { return RawMessage.Type == Telegram.Bot.Types.Enums.MessageType.Voice; } }
        public bool IsFile { get { return IsDocument || IsPhoto || IsVoice; } }
        public bool IsCallback { get { return RawCallback != null; } }
        public string CallbackData { get { return RawCallback?.Data; } }

        public Message Raw { get { return RawMessage; } }
        public CallbackQuery Callback { get { return RawCallback; } }

        /// <summary>
        /// Returns "" for anything that is not a document, voice or photo message, or when the
        /// attachment holds no id.
        /// </summary>
        public string FileId {
            get {
                if (IsDocument) { return RawMessage.Document?.FileId ?? ""; }
                if (IsVoice) { return RawMessage.Voice?.FileId ?? ""; }
                if (IsPhoto) { return GetFileIdPhoto(); }
                return "";
            }
        }

        /// <summary>
        /// Picks the photo size with the largest FileSize. Sizes with no FileSize are skipped, and
        /// a single size of zero bytes is never chosen, so the result can be "" even when Photo is
        /// not empty. Example: sizes of 1200, 54000 and 210000 bytes give the id of the 210000 one.
        /// </summary>
        private string GetFileIdPhoto() {
            if (RawMessage.Photo == null) { return ""; }

            var toReturn = "";

            long maxSize = 0;
            foreach(var photo in RawMessage.Photo) {
                if (photo.FileSize != null) {
                    if (photo.FileSize > maxSize) { 
                        maxSize = (long)photo.FileSize;
                        toReturn = photo.FileId;
                    }
                }
            }

            return toReturn;
        }

        public string FileName {
            get {
                if (IsDocument) { return RawMessage.Document?.FileName ?? ""; }
                return "";
            }
        }

        public override string ToString()
        {
            return $"ChatId:{ChatId}; Id:{Id}; Type:{Type}; Text:{Text}; IsFile:{IsFile}; IsCallback:{IsCallback}";
        }
    }
}
