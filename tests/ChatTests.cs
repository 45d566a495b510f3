using System.Linq;
using Martian;
using Xunit;

public class ChatTests : GameTest
{
    const string Rook = "login=rook&password=secret2";

    public ChatTests()
    {
        Server();
        Load("Lobby");
    }

    string RookSays(string text)
    {
        ToServer("chat/send", Rook + "&text=" + text);
        Until(() => SuperChat.s.msgBtns.Any(m => m.msgText == text));
        return SuperChat.s.msgBtns.First(m => m.msgText == text).id.ToString();
    }

    [Fact]
    public void AMessageShowsInBothGamesAndAnEmptyOneIsNotSent()
    {
        LogIn("ace", "secret1");
        Page("send-chat-message", "{\"text\":\"\"}");
        Page("send-chat-message", "{\"text\":\"hello all\"}");
        Until(() => SuperChat.s.msgBtns.Count > 0);
        Frames(1);
        Assert.Equal("[{\"id\":1,\"nickname\":\"Ace\",\"login\":\"ace\",\"message\":\"hello all\",\"ban\":0,\"mine\":true,\"isAdmin\":true}]", Published("lobby.chat"));
        Assert.Equal("M\t1\t0\tace\tAce\thello all", ToServer("chat", Rook).Split('\n')[0]);
    }

    [Fact]
    public void ABannedPlayersMessageIsRefused()
    {
        LogIn("spammer", "secret3");
        Page("send-chat-message", "{\"text\":\"buy now\"}");
        Until(() => Output.Contains("You are banned from the chat."));
        Frames(1);
        Assert.Equal("true", Published("lobby.chatBanned"));
        Assert.Empty(SuperChat.s.msgBtns);
    }

    [Fact]
    public void TheOnlineRosterListsThePlayersInTheChat()
    {
        LogIn("ace", "secret1");
        ToServer("chat", Rook);
        Until(() => SuperChat.s.lobbyNicknames.Count == 2);
        Frames(1);
        Assert.Equal("[{\"nickname\":\"Ace\"},{\"nickname\":\"Rook\"}]", Published("lobby.online"));
        Assert.Equal("2", Published("lobby.onlineCount"));
    }

    [Fact]
    public void AModeratorDeletesKicksBansAndBlocks()
    {
        LogIn("ace", "secret1");
        Until(() => SuperChat.s.isMod);
        Page("delete-msg", "{\"id\":\"" + RookSays("first") + "\"}");
        Until(() => SuperChat.s.msgBtns.Count == 0);
        Page("kick-user", "{\"login\":\"rook\",\"id\":\"" + RookSays("second") + "\"}");
        Until(() => !SuperChat.s.lobbyNicknames.Contains("Rook"));
        Page("ban-user", "{\"id\":\"" + SuperChat.s.msgBtns[0].id + "\"}");
        Until(() => SuperChat.s.msgBtns[0].ban == 1);
        Assert.Contains("\"chatBanned\":true", ToServer("chat/send", Rook + "&text=third"));
        Page("block-user", "{\"login\":\"rook\"}");
        Until(() => SuperChat.s.msgBtns.Count == 0);
    }

    [Fact]
    public void ADeleteWithoutAnIdFallsToTheLoginAndAKickWithoutALoginToTheId()
    {
        LogIn("ace", "secret1");
        Until(() => SuperChat.s.isMod);
        RookSays("one");
        RookSays("two");
        Page("delete-msg", "{\"login\":\"rook\"}");
        Until(() => SuperChat.s.msgBtns.Count == 0);
        Page("kick-user", "{\"id\":\"" + RookSays("three") + "\"}");
        Until(() => SuperChat.s.lobbyNicknames.SequenceEqual(new[] { "Ace" }));
    }
}
