/*
 * Wraps the inherited Max bot client calls in methods that take ids as strings, parse them to long
 * and return an InvokeResult instead of throwing. The wrapper methods catch every exception and
 * turn it into an error result whose Value is the exception message. Besides the wrappers, the
 * class offers factory methods for keyboard buttons and a fluent MessageBuilder. The builder
 * collects text, attachments and inline buttons into one NewMessageBody. RecognizeBody lets the
 * edit and callback-answer wrappers accept a Message, a ready NewMessageBody or a MessageBuilder,
 * and reduces each to a NewMessageBody before the client is called.
 */
using MaxBotApi.Clients;
using MaxBotApi.Interfaces;
using MaxBotApi.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MaxBotApi.Clients
{
        /// <summary>
        /// Carries a numeric status and the raw response text along with the message. The status
        /// defaults to 0 and the response to null when the thrower has neither.
        /// </summary>
        internal class MaxBotApiException : Exception
        {
            public int StatusCode { get; }
            public string ResponseContent { get; }

            public MaxBotApiException(string message, int statusCode = 0, string responseContent = null)
                : base(message)
            {
                StatusCode = statusCode;
                ResponseContent = responseContent;
            }

            /// <summary>
            /// Produces text such as "MaxBotApiException [404]: Not found". A newline and
            /// "Response: ..." are appended only when ResponseContent is neither null nor empty.
            /// </summary>
            public override string ToString()
            {
                return $"MaxBotApiException [{StatusCode}]: {Message}" +
                       (string.IsNullOrEmpty(ResponseContent) ? "" : $"\nResponse: {ResponseContent}");
            }
        }


    /// <summary>
    /// Every wrapper reaches the client through an IMaxBotClient cast of this instance, so the base
    /// type must implement that interface.
    /// </summary>
    public class MaxBotMessenger : MaxBotClient
    {
        
        /// <summary>
        /// Token and timeout go to the base constructor unchanged; nothing is checked here.
        /// </summary>
        public MaxBotMessenger(string access_Token, int timeout) : base(access_Token, timeout)
        {
         
        }



        /// <summary>
        /// Turns a required id string into a long. Null, empty or whitespace throws a plain
        /// Exception with the message in except, non-numeric text makes long.Parse throw
        /// FormatException, and values outside the long range throw OverflowException. Callers
        /// catch all of these and turn them into error results. Example: " 42 " parses to 42,
        /// because long.Parse allows leading and trailing whitespace by default.
        /// </summary>
        private long GetCorrectLongParametr(string chkChatId,string except = "The chatId cannot be empty")
        {
            long longChatId = 0;
            if (!String.IsNullOrWhiteSpace(chkChatId))
            {
                longChatId = long.Parse(chkChatId);
            }
            else
            {
                throw new Exception(except);
            }
            return longChatId;
        }
        /// <summary>
        /// Reduces the accepted body shapes to one NewMessageBody. A null body returns null, which
        /// lets callers send no body at all. Any other type throws ArgumentException, which the
        /// calling wrapper reports as an error result.
        /// </summary>
        private  NewMessageBody RecognizeBody(object body)
        {
            NewMessageBody nmbBody = null;
            if (body != null)
            {
                if (body is Message)
                {
                    var messageBody = (Message)body;
                    nmbBody = new NewMessageBody();
                    nmbBody.Text = messageBody.Body.Text;
                    nmbBody.Attachments = messageBody.Body.Attachments;
                    // The new link takes the source message's link type and the Mid of the message
                    // that link points to, not the Mid of the source message itself.
                    nmbBody.Link = new NewMessageLink()
                    {
                        Type = messageBody.Link.Type,
                        Mid = messageBody.Link.Message.Mid
                    };
                }
                else if (body is NewMessageBody)
                {
                    // The same instance is passed on, not a copy, so later changes by the caller
                    // still reach it.
                    nmbBody = (NewMessageBody)body;
                }
                else if (body is MaxMessage.MessageBuilder)
                {
                    // Build() with its default argument appends the keyboard attachment to the
                    // builder's own body whenever buttons were added. Each call on the same
                    // builder appends another one.
                    nmbBody = ((MaxMessage.MessageBuilder)body).Build();
                }
                else
                {
                    throw new ArgumentException("Unknow type of body");
                }
            }
            return nmbBody;
        }

        #region Wrappers
        /// <summary>
        /// This is the pattern every wrapper follows. On success, Value holds the client's result
        /// and IsError stays false. On any exception, Value holds the exception message and IsError
        /// is true.
        /// </summary>
        public InvokeResult MaxGetBotInfo()
        {
            try
            {
                return new InvokeResult(((IMaxBotClient)this).GetBotInfo());
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }

        /// <summary>
        /// A blank marker means no marker and becomes null; otherwise it is parsed with long.Parse.
        /// count is forwarded unchanged, with 50 as the default.
        /// </summary>
        public InvokeResult MaxGetChats(int count = 50, string marker = null)
        {
            try
            {
                long? long_marker = null;
                if(!String.IsNullOrWhiteSpace(marker))
                {
                    long_marker = long.Parse(marker);
                }
                return new InvokeResult(((IMaxBotClient)this).GetChats(count, long_marker));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }

        /// <summary>
        /// Does the same check inline as GetCorrectLongParametr, with the same message for a blank
        /// id.
        /// </summary>
        public InvokeResult MaxGetChatById(string chatId)
        {
            try
            {
                long longChatId = 0;
                if (!String.IsNullOrWhiteSpace(chatId))
                {
                    longChatId = long.Parse(chatId);
                }
                else
                {
                    throw new Exception("The chatId cannot be empty");
                }
                return new InvokeResult(((IMaxBotClient)this).GetChatById(longChatId));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }

        /// <summary>
        /// Blank title or pin are turned into null, so the client never receives empty strings.
        /// chatId is parsed directly rather than through the helper. A null or empty chatId
        /// therefore fails inside long.Parse, not with the "cannot be empty" message.
        /// </summary>
        public InvokeResult MaxUpdateChat(string chatId, string title = null, string pin = null, bool? notify = null)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(title))
                    title = null;                
                if (String.IsNullOrWhiteSpace(pin))
                    pin = null;
                var resChatId = long.Parse(chatId);
                return new InvokeResult(((IMaxBotClient)this).UpdateChat(resChatId,title,pin,notify));
            }
            catch(Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }

        /// <summary>
        /// The helper rejects a blank or non-numeric id before the client is reached.
        /// </summary>
        public InvokeResult MaxDeleteChat(string chatId)
        {
            try
            {
                long longChatId = GetCorrectLongParametr(chatId);
                return new InvokeResult(((IMaxBotClient)this).DeleteChat(longChatId));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }

        /// <summary>
        /// Only chatId is checked; action goes to the client as given, even when blank.
        /// </summary>
        public InvokeResult MaxSendChatAction(string chatId, string action)
        {
            try
            {
                long longChatId = GetCorrectLongParametr(chatId);
                return new InvokeResult(((IMaxBotClient)this).SendChatAction(longChatId, action));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }
        public InvokeResult MaxGetPinnedMessage(string chatId)
        {
            try
            {
                long longChatId = GetCorrectLongParametr(chatId);
                return new InvokeResult(((IMaxBotClient)this).GetPinnedMessage(longChatId));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }

        /// <summary>
        /// messageId stays a string and is not parsed. ntfy defaults to true and is forwarded
        /// unchanged.
        /// </summary>
        public InvokeResult MaxPinMessage(string chatId, string messageId, bool ntfy = true)
        {
            try
            {
                long longChatId = GetCorrectLongParametr(chatId);
                return new InvokeResult(((IMaxBotClient)this).PinMessage(longChatId, messageId, ntfy));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }

        public InvokeResult MaxUnpinMessage(string chatId)
        {
            try
            {
                long longChatId = GetCorrectLongParametr(chatId);
                return new InvokeResult(((IMaxBotClient)this).UnpinMessage(longChatId));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }

        /// <summary>
        /// Same shape as the other single-chat wrappers: parse the id through the helper, then
        /// forward it.
        /// </summary>
        public InvokeResult MaxGetBotMembership(string chatId)
        {
            try
            {
                long longChatId = GetCorrectLongParametr(chatId);
                return new InvokeResult(((IMaxBotClient)this).GetBotMembership(longChatId));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }
        public InvokeResult MaxRemoveBotFrom(string chatId)
        {
            try
            {
                long longChatId = GetCorrectLongParametr(chatId);
                return new InvokeResult(((IMaxBotClient)this).RemoveBotFrom(longChatId));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }

        public InvokeResult MaxGetChatAdmins(string chatId)
        {
            try
            {
                long longChatId = GetCorrectLongParametr(chatId);
                return new InvokeResult(((IMaxBotClient)this).GetChatAdmins(longChatId));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }
        /// <summary>
        /// Both ids are parsed first, and the user id gets its own empty-id message. permissions is
        /// split on commas without trimming, so "a, b" becomes "a" and " b". A blank permissions
        /// string returns an error result without calling the client.
        /// </summary>
        public InvokeResult MaxAddChatAdmin(string chatId, string userId, string permissions)
        {
            try
            {
                long longChatId = GetCorrectLongParametr(chatId);
                long longUserId = GetCorrectLongParametr(userId,"The User Id cannot be empty");
                if (!String.IsNullOrWhiteSpace(permissions))
                {
                    List<string> listPerm = permissions.Split(',').ToList();
                    return new InvokeResult(((IMaxBotClient)this).AddChatAdmin(longChatId, longUserId, listPerm));
                }
                else
                    return new InvokeResult("Permissions cannot be empty") { IsError = true };
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }

        /// <summary>
        /// Fails on the first bad id: the chat id is parsed first, then the user id.
        /// </summary>
        public InvokeResult MaxRemoveChatAdmin(string chatId, string userId)
        {
            try
            {
                long longChatId = GetCorrectLongParametr(chatId);
                long longUserId = GetCorrectLongParametr(userId, "The User Id cannot be empty");
                return new InvokeResult(((IMaxBotClient)this).RemoveChatAdmin(longChatId, longUserId));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }
        /// <summary>
        /// A blank marker stays null, so the helper's empty-id message never shows for it. A null
        /// userIds stays null. Otherwise each element is parsed with long.Parse, for example
        /// ["1","2"] becomes [1,2], and one bad entry fails the whole call.
        /// </summary>
        public InvokeResult MaxGetChatMembers(string chatId, List<string> userIds = null, int count = 50, string marker = null)
        {
            try
            {
                long longChatId = GetCorrectLongParametr(chatId);
                long? long_marker = null;
                if (!String.IsNullOrWhiteSpace(marker))
                    long_marker = GetCorrectLongParametr(marker);

                var longUserIds = userIds?.Select(s => long.Parse(s)).ToList();
                return new InvokeResult(((IMaxBotClient)this).GetChatMembers(longChatId, longUserIds, count, long_marker));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }

        /// <summary>
        /// A null list reaches the client as null; otherwise every entry must parse as a long.
        /// </summary>
        public InvokeResult MaxAddChatMembers(string chatId, List<string> userIds)
        {
            try
            {
                long longChatId = GetCorrectLongParametr(chatId);
                var longUserIds = userIds?.Select(s => long.Parse(s)).ToList();
                return new InvokeResult(((IMaxBotClient)this).AddChatMember(longChatId, longUserIds));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }

        /// <summary>
        /// block defaults to false and is forwarded unchanged to RemoveChatMembers.
        /// </summary>
        public InvokeResult MaxRemoveChatMember(string chatId, string userId, bool block = false)
        {
            try
            {
                long longChatId = GetCorrectLongParametr(chatId);
                long longUserId = GetCorrectLongParametr(userId, "The User Id cannot be empty");
                return new InvokeResult(((IMaxBotClient)this).RemoveChatMembers(longChatId, longUserId, block));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }

        /// <summary>
        /// Maps the type name to UploadFileType ignoring case, so "Image" and "IMAGE" both give
        /// UploadFileType.Image. An unknown name returns an error result listing the four allowed
        /// keys. A null fileType makes TryGetValue throw ArgumentNullException, which is caught.
        /// The map is rebuilt on every call.
        /// </summary>
        public InvokeResult MaxSimpleUploadFile(string filePath, string fileType, int maxRetries = 3)
        {
            try
            {
                var typeMap = new Dictionary<string, UploadFileType>(StringComparer.OrdinalIgnoreCase)
                {
                    { "image", UploadFileType.Image },
                    { "video", UploadFileType.Video },
                    { "audio", UploadFileType.Audio },
                    { "file", UploadFileType.File }
                };

                if (!typeMap.TryGetValue(fileType, out var Filetype))
                {
                    return new InvokeResult($"Неверный тип файла: {fileType}. Допустимые значения: {string.Join(", ", typeMap.Keys)}") { IsError = true };                   
                }
                return new InvokeResult(((IMaxBotClient)this).SimpleUploadFile(filePath, Filetype, maxRetries));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }

        /// <summary>
        /// Joins the ids with commas, so ["a","b"] becomes "a,b". An empty list becomes "" and is
        /// still sent. Only a null list is rejected before the call.
        /// </summary>
        public InvokeResult MaxGetMessagesByIds(List<string> messageIds)
        {
            try
            {
                if (messageIds != null)
                {
                    var joinedMessageIds = string.Join(",", messageIds);
                    return new InvokeResult(((IMaxBotClient)this).GetMessagesByIds(joinedMessageIds));
                }
                else
                    return new InvokeResult("The Message Ids cannot be empty") { IsError = true };
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }

        /// <summary>
        /// start and end are optional and reach the client as given, with null passed through.
        /// </summary>
        public InvokeResult MaxGetChatMessages(string chatId, DateTime? start = null, DateTime? end = null, int count = 50)
        {
            try
            {
                long longChatId = GetCorrectLongParametr(chatId);
                return new InvokeResult(((IMaxBotClient)this).GetMessagesByPeriod(longChatId, start, end, count));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }

        /// <summary>
        /// userId goes through the helper with its default message, so a blank userId reports "The
        /// chatId cannot be empty". The body is forwarded as-is, without RecognizeBody.
        /// </summary>
        public InvokeResult MaxSendMessageToUser(string userId, NewMessageBody body)
        {
            try
            {
                long longChatId = GetCorrectLongParametr(userId);                
                return new InvokeResult(((IMaxBotClient)this).SendMessageToUser(longChatId, body));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }

        /// <summary>
        /// The body is forwarded as given; only the chat id is checked.
        /// </summary>
        public InvokeResult MaxSendMessageToChat(string chatId, NewMessageBody body)
        {
            try
            {
                long longChatId = GetCorrectLongParametr(chatId);                
                return new InvokeResult(((IMaxBotClient)this).SendMessageToChat(longChatId, body));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }

        /// <summary>
        /// body may be a Message, a NewMessageBody, a MessageBuilder or null; an unknown type ends
        /// as an error result. messageId and TextMessage are forwarded unchanged.
        /// </summary>
        public InvokeResult MaxEditMessage(string messageId, string TextMessage, object body)
        {
            try
            {
                NewMessageBody editBody = RecognizeBody(body);
                return new InvokeResult(((IMaxBotClient)this).EditMessage(messageId, TextMessage, editBody));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }

        /// <summary>
        /// messageId is passed through untouched, so any check on it happens in the client.
        /// </summary>
        public InvokeResult MaxDeleteMessage(string messageId)
        {
            try
            {                
                return new InvokeResult(((IMaxBotClient)this).DeleteMessage(messageId));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }


        /// <summary>
        /// The token is forwarded unchecked.
        /// </summary>
        public InvokeResult MaxGetVideoInfo(string videoToken)
        {
            try
            {
                return new InvokeResult(((IMaxBotClient)this).GetVideoInfo(videoToken));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }

        /// <summary>
        /// A null message gives a null body, so only callbackId and the optional notification carry
        /// content.
        /// </summary>
        public InvokeResult MaxSendInlineButtonsAnswer(string callbackId, object? message = null, string? notification = null)
        {
            try
            {
                NewMessageBody editBody = RecognizeBody(message);                
                return new InvokeResult(((IMaxBotClient)this).SendInlineButtonsAnswer(callbackId,editBody,notification));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }

        /// <summary>
        /// The marker is parsed only when non-blank. timeoutSeconds, CountMessage and isOnlyDialogs
        /// go to the client unchanged.
        /// </summary>
        public InvokeResult MaxWaitForMessage(int timeoutSeconds = 30, string? marker = null, int CountMessage = 1, bool isOnlyDialogs = true)
        {
            try
            {               
                long? long_marker = null;

                if (!String.IsNullOrWhiteSpace(marker))
                    long_marker = GetCorrectLongParametr(marker);

                return new InvokeResult(((IMaxBotClient)this).WaitForMessage(timeoutSeconds, long_marker, CountMessage, isOnlyDialogs));
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }
        /// <summary>
        /// With no attachments it returns "" as a success result and downloads nothing; a null
        /// response throws and ends as an error result. The path is checked for being a directory
        /// only after the download. A directory path splits the client's string on '|', so
        /// "a.jpg|b.png" becomes ["a.jpg","b.png"]. Any other path returns the string as is.
        /// </summary>
        public InvokeResult DownloadAttachments(string path,UpdatesResponse response, int timeout)
        {
            try
            {
                if (response.Attachments == null || response.Attachments.Count == 0)
                    return new InvokeResult("");
                string checkRes = ((IMaxBotClient)this).DownloadAttachments(path, response, timeout);
                var file = new FileInfo(path);
                if((file.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    return new InvokeResult(new List<string>(checkRes.Split('|')));
                }
                else
                {
                    return new InvokeResult(checkRes);
                }
            }
            catch (Exception exp)
            {
                return new InvokeResult(exp.Message) { IsError = true };
            }
        }

        #endregion
        #region MessageBuilder
        /// <summary>
        /// Gives the same result as MaxMessage.Create(text): a fresh builder whose body holds the
        /// text and an empty attachment list.
        /// </summary>
        public MaxMessage.MessageBuilder CreateMessageBuilder(string text)
        {
            return MaxMessage.Create(text);
        }
        #endregion

        #region Wrappers for create keyboard
        // Методы-обертки для слоя C#
        public CallbackButton CreateCallbackButton(string text, string payload)
        {
            
            // The payload is returned to the bot when the button is pressed, through the callback
            // path that MaxSendInlineButtonsAnswer answers.
            return new MaxBotApi.Models.CallbackButton()
            {
                Text = text,                
                Payload = payload
            };
        }

        public LinkButton CreateLinkButton(string text, string url)
        {            
            // The button carries only its text and target url.
            return new MaxBotApi.Models.LinkButton()
            {
                Text = text,                
                Url = url
            };
        }

        public GeoButton CreateGeoButton(string text)
        {            
            // Quick is always set to true here; the caller cannot change it.
            return new MaxBotApi.Models.GeoButton
            {
                Text = text,                
                Quick = true
            };
        }
       
        public ContactButton CreateContactButton(string text)
        {            
            // Only the label is set; any other properties keep their defaults.
            return new MaxBotApi.Models.ContactButton()
            {
                Text = text                
            };
        }
        public MessageButton CreateMessageButton(string text)
        {           
            // Like the contact button, only the label is set.
            return new MaxBotApi.Models.MessageButton()
            {
                Text = text                
            };
        }

        public ClipboardButton CreateClipboardButton(string text, string payload)
        {           
            // Carries the text shown on the button and a payload string.
            return new MaxBotApi.Models.ClipboardButton
            {
                Text = text,
                Payload = payload
                
            };
        }

        public OpenAppButton CreateOpenAppButton(string text, string app, long contactId, string payload)
        {
            // The app value is stored in WebApp; the contact id and payload are copied as given.
            return new MaxBotApi.Models.OpenAppButton
            {
                Text = text,
                WebApp = app,
                ContactId = contactId,
                Payload = payload
            
            };
        }
        #endregion


        #region Wrappers for create messages


        // Методы для слоя C#
        public MaxMessage.MessageBuilder AddPhotoToBuilder(MaxMessage.MessageBuilder builder, string token, string url, long ? photoId)
        {
            // Each of these helpers forwards to the builder and returns that same builder, so
            // calls can be chained either way. AddPhoto turns a blank token or url into null.
            return builder.AddPhoto(token, url, photoId);
        }

        public MaxMessage.MessageBuilder AddVideoToBuilder(MaxMessage.MessageBuilder builder, string? token = null)
        {
            // The token is passed through without the blank-to-null step that photos get.
            return builder.AddVideo(token);
        }

        public MaxMessage.MessageBuilder AddFileToBuilder(MaxMessage.MessageBuilder builder, string? token = null)
        {
            // Same forwarding shape as the video helper.
            return builder.AddFile(token);
        }

        public MaxMessage.MessageBuilder AddAudioToBuilder(MaxMessage.MessageBuilder builder, string? token = null)
        {
            // Same forwarding shape as the video helper.
            return builder.AddAudio(token);
        }
        public MaxMessage.MessageBuilder AddLocationToBuilder(MaxMessage.MessageBuilder builder, double lat, double lon)
        {
            // Coordinates are forwarded unchecked.
            return builder.AddLocation(lat, lon);
        }

        public MaxMessage.MessageBuilder AddContactToBuilder(MaxMessage.MessageBuilder builder, string name, string? contactId = null, string? vcfInfo = null, string ? vcfPhone = null)
        {
            // Only name is required; the other contact fields stay null when omitted.
            return builder.AddContact(name, contactId,vcfInfo,vcfPhone);
        }

        public MaxMessage.MessageBuilder AddShareToBuilder(MaxMessage.MessageBuilder builder, string token, string? url = null)
        {
            // The token is required here, although AddShare itself allows null.
            return builder.AddShare(token, url);
        }

        public MaxMessage.MessageBuilder AddStickerToBuilder(MaxMessage.MessageBuilder builder, string code, string? url = null)
        {
            // The sticker code is required here, although AddSticker itself allows null.
            return builder.AddSticker(code, url);
        }
        #endregion

        /// <summary>
        /// Value holds either the client's result or an error message. Because both can be strings,
        /// only IsError tells them apart. IsError is false unless set through the initializer.
        /// </summary>
        public class InvokeResult
        {
            public object? Value;
            public bool IsError { get; set; } = false;
            public InvokeResult(object rVal)
            {
                Value = rVal;
            }
            
        }

        public static class MaxMessage
        {
            /// <summary>
            /// Starts a builder; the text may be null for messages made only of attachments.
            /// </summary>
            public static MessageBuilder Create(string? text = null) => new(text);

            /// <summary>
            /// Mutable, and owns one NewMessageBody. Build returns that same instance, so changes
            /// made through the builder after Build also alter the body already returned.
            /// </summary>
            public class MessageBuilder
            {
                private readonly NewMessageBody _body;
                /// <summary>
                /// Rows of inline buttons; stays null until the first AddButton, so messages
                /// without buttons get no keyboard attachment.
                /// </summary>
                private List<List<InlineButton>>? _keyboard;

                public MessageBuilder(string? text)
                {
                    // Attachments starts as an empty collection, so every Add method can append
                    // without a null check.
                    _body = new NewMessageBody
                    {
                        Text = text,
                        Attachments = []
                    };
                }

                public MessageBuilder SetFormat(TextFormat format)
                {
                    _body.Format = format;
                    return this;
                }

                // отключение уведомлений
                public MessageBuilder DisableNotify()
                {
                    // No method sets Notify back to true; until this is called, NewMessageBody's
                    // own default applies.
                    _body.Notify = false;
                    return this;
                }

                public MessageBuilder SetLink(string mid, string type = "reply")
                {
                    // Replaces any earlier link; type defaults to "reply".
                    _body.Link = new NewMessageLink { Mid = mid, Type = type };
                    return this;
                }

                public MessageBuilder AddPhoto(string? token = null, string? url = null, long? photoId = null)
                {
                    // Blank token and url are stored as null; photoId is stored as given.
                    if (String.IsNullOrWhiteSpace(token))
                        token = null;
                    if (String.IsNullOrWhiteSpace(url))
                        url = null;

                    _body.Attachments.Add(new ImageAttachment
                    {
                        Payload = new PhotoAttachmentPayload
                        {
                            Token = token,
                            Url = url,
                            Photo_id = photoId
                        }
                    });
                    return this;
                }

                public MessageBuilder AddVideo(string? token = null)                
                {
                    // Every Add method appends, so attachments keep the order of the calls, and
                    // repeated calls add duplicates.
                    _body.Attachments.Add(new VideoAttachment
                    {
                        Payload = new VideoPayload{Token = token}
                    });
                    return this;
                }

                public MessageBuilder AddAudio(string? token = null)
                {
                    _body.Attachments.Add(new AudioAttachment
                    {
                        Payload = new AudioPayload { Token = token }
                    });
                    return this;
                }

                public MessageBuilder AddFile(string? token = null)
                {
                    _body.Attachments.Add(new FileAttachment
                    {
                        Payload = new FilePayload { Token = token }
                    });
                    return this;
                }

                public MessageBuilder AddSticker(string? code = null, string? url = null)
                {
                    _body.Attachments.Add(new StickerAttachment
                    {
                        Payload = new StickerPayload { Code = code, Url = url }
                    });
                    return this;
                }

                public MessageBuilder AddLocation(double lat, double lon)
                {
                    // Coordinates are stored directly on the attachment rather than in a payload
                    // object.
                    _body.Attachments.Add(new LocationAttachment
                    {
                        Latitude = lat,
                        Longitude = lon
                    });
                    return this;
                }

                public MessageBuilder AddContact(string name, string? contactId = null, string? vcfInfo = null, string? vcfPhone = null)
                {
                    _body.Attachments.Add(new ContactAttachment
                    {
                        Payload = new ContactPayload
                        {
                            Name = name,
                            ContactId = contactId,
                            VcfInfo = vcfInfo,
                            VcfPhone = vcfPhone
                        }
                    });
                    return this;
                }

                public MessageBuilder AddShare(string? token = null, string? url = null)
                {
                    _body.Attachments.Add(new ShareAttachment
                    {
                        Payload = new SharePayload { Token = token, Url = url }
                    });
                    return this;
                }


                public MessageBuilder AddButton(InlineButton button, bool newRow = false)
                {
                    // The first call creates one empty row, so the first button always has a row
                    // to go into.
                    _keyboard ??= [[]];

                    // A new row is opened only when the current last row already has buttons, so
                    // no empty rows appear. Example: AddButton(A), AddButton(B, true),
                    // AddButton(C) gives [[A],[B,C]]; AddButton(A, true) as the first call gives
                    // [[A]].
                    if (newRow && _keyboard.Last().Count > 0)
                        _keyboard.Add([]);

                    _keyboard.Last().Add(button);
                    return this;
                }

                public NewMessageBody Build(bool isRealBuil = true)
                {
                    // With isRealBuil false the body is returned without the keyboard. With true
                    // and buttons present, each call appends a new keyboard attachment that refers
                    // to the same _keyboard list.
                    if (isRealBuil && _keyboard != null)
                    {
                        _body.Attachments.Add(new InlineKeyboardAttachment
                        {
                            Payload = new KeyboardPayload { Buttons = _keyboard }
                        });
                    }
                    return _body;
                }

                
            }
        }
    }
}
