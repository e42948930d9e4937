using System.Collections.Generic;

namespace TorroTia
{
    public enum MessageKey
    {
        E05002_not_support
    }

    /// <summary>
    /// The program's message table: the title text of each message key.
    /// </summary>
    public static class GlobalViewResource
    {
        public static class Message
        {
            private static readonly Dictionary<MessageKey, string> Texts = new Dictionary<MessageKey, string>
            {
                { MessageKey.E05002_not_support, "Not supported" }
            };

            public static string GetMessage(MessageKey key) => Texts[key];
        }
    }
}
