using System;
using System.Collections.Generic;
using MaxBotApi.Models;

namespace MaxBotApi.Interfaces
{
    /// <summary>
    /// The Max Bot API calls, as MaxBotMessenger makes them.
    /// </summary>
    public interface IMaxBotClient
    {
        User GetBotInfo();
        ChatsResponse GetChats(int count, long? marker);
        Chat GetChatById(long chatId);
        Chat UpdateChat(long chatId, string? title, string? pin, bool? notify);
        ResponseBase DeleteChat(long chatId);
        ResponseBase SendChatAction(long chatId, string action);
        PinnedMessageResponse GetPinnedMessage(long chatId);
        ResponseBase PinMessage(long chatId, string messageId, bool notify);
        ResponseBase UnpinMessage(long chatId);
        ChatMember GetBotMembership(long chatId);
        ResponseBase RemoveBotFrom(long chatId);
        AdminResponse GetChatAdmins(long chatId);
        ResponseBase AddChatAdmin(long chatId, long userId, List<string> permissions);
        ResponseBase RemoveChatAdmin(long chatId, long userId);
        ChatMembersResponse GetChatMembers(long chatId, List<long>? userIds, int count, long? marker);
        AddMembersResponse AddChatMember(long chatId, List<long>? userIds);
        ResponseBase RemoveChatMembers(long chatId, long userId, bool block);
        UploadResult SimpleUploadFile(string filePath, UploadFileType type, int maxRetries);
        MessagesResponse GetMessagesByIds(string messageIds);
        MessagesResponse GetMessagesByPeriod(long chatId, DateTime? start, DateTime? end, int count);
        Message SendMessageToUser(long userId, NewMessageBody body);
        Message SendMessageToChat(long chatId, NewMessageBody body);
        ResponseBase EditMessage(string messageId, string? text, NewMessageBody? body);
        ResponseBase DeleteMessage(string messageId);
        VideoInfo GetVideoInfo(string videoToken);
        ResponseBase SendInlineButtonsAnswer(string callbackId, NewMessageBody? message, string? notification);
        UpdatesResponse WaitForMessage(int timeoutSeconds, long? marker, int count, bool isOnlyDialogs);
        string DownloadAttachments(string path, UpdatesResponse response, int timeout);
    }
}
