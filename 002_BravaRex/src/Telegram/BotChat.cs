using System;

namespace Telegram
{
    public class BotChat
    {
        public long Id { get; set; }
        public string Username { get; set; } = "";

        /// <summary>
        /// Returns null if reading ChatId or From throws.
        /// </summary>
        internal static BotChat? Create(BotMessage message) {

            try {
                var toReturn = new BotChat() { Id = message.ChatId, Username = message.From };
                return toReturn;
            }catch{ return null; }
        }

        internal static BotChat? Import(string str)
        {
            BotChat toReturn = new BotChat();

            // Empty entries are removed, so "42||" and "42" both import as Id 42 with an empty
            // Username.
            var buffer = str.Split('|',StringSplitOptions.RemoveEmptyEntries);

            if (buffer.Length > 0 && long.TryParse(buffer[0], out long result)) { toReturn.Id = result; }
            else { return null; }

            // With no second field, buffer[1] throws and Username stays "".
            try{ toReturn.Username = buffer[1]; }catch { }



            return toReturn;
        }

        internal string Export()
        {
            return $"{Id}|{Username}";
        }

    }
}
