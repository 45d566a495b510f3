using System.Collections.Generic;

namespace Martian.UI.Chat
{
    public static class ChatCore
    {
        // The moderator accounts, as the chat server last named them.
        public static HashSet<string> admins = new HashSet<string>();

        public static bool IsAdmin(string login) => !string.IsNullOrEmpty(login) && admins.Contains(login);
    }
}
