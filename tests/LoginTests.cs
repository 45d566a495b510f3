using Martian;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LoginTests : GameTest
{
    public LoginTests()
    {
        // The server advertises version 9 with a download link; the version-gate test expects this
        // to be reported as a required update.
        Server(0, "--version", "9", "--download-url", "https://dl.example/v9");
        Load("Lobby");
        Until(() => Find("panelLogin").activeSelf);
    }

    static string Text(string name) => Find(name).GetComponent<Text>().text;

    [Fact]
    public void PageLoginPublishesTheAccountAndTheLoginPanelGoes()
    {
        LogIn("ace", "secret1");
        Frames(1);
        // Published values are raw JSON text, so strings keep their quotes while numbers and
        // booleans do not.
        Assert.Equal("\"lobby\"", Published("phase"));
        Assert.Equal("true", Published("auth.logged"));
        Assert.Equal("\"Ace\"", Published("player.nickname"));
        // Level, xp, xpNeeded, credits and rank all come from the seeded account, not from
        // anything the test sets.
        Assert.Equal("11", Published("player.level"));
        Assert.Equal("520", Published("player.xp"));
        Assert.Equal("550", Published("player.xpNeeded"));
        Assert.Equal("1500", Published("player.motorBucks"));
        Assert.Equal("1", Published("player.rank"));
        Assert.False(Find("panelLogin").activeSelf);
        Assert.False(Find("LoginPanel").GetComponent<Image>().enabled);
    }

    [Fact]
    public void RegisterMakesTheAccountAndLogsIn()
    {
        Page("register", "{\"username\":\"newbie\",\"password\":\"pass12345\",\"nickname\":\"Newb\"}");
        // Registration completes over the server, so the test waits on phpLogin.logged, then
        // confirms the stored nickname by logging in as the new user.
        Until(() => phpLogin.logged);
        Frames(1);
        Assert.Equal("\"Newb\"", Published("player.nickname"));
        Assert.Contains("\"nickname\":\"Newb\"", ToServer("login", "login=newbie&password=pass12345"));
    }

    [Fact]
    public void GuestThenLogoutBringsTheLoginFormBack()
    {
        Page("play-as-guest");
        Frames(1);
        // Guest play counts as logged in; logout then returns the phase to login and shows the
        // panel again.
        Assert.Equal("true", Published("auth.isGuest"));
        Assert.Equal("true", Published("auth.logged"));
        Page("logout");
        Frames(1);
        Assert.Equal("\"login\"", Published("phase"));
        Assert.Equal("false", Published("auth.logged"));
        Assert.True(Find("panelLogin").activeSelf);
    }

    [Fact]
    public void LoginModesSwitchThePanelsAndAuthModeFollows()
    {
        Page("set-login-mode", "{\"mode\":\"newAccount\"}");
        Frames(1);
        Assert.True(Find("panelNewAccount").activeSelf);
        Assert.False(Find("panelLogin").activeSelf);
        Assert.Equal("\"newAccount\"", Published("auth.mode"));
        Page("cancel-new-account");
        Frames(1);
        Assert.True(Find("panelLogin").activeSelf);
        Assert.Equal("\"login\"", Published("auth.mode"));
        // The connecting mode hides both login panels with no frame step, the same panel state the
        // lost-connection test checks.
        Page("set-login-mode", "{\"mode\":\"connecting\"}");
        Assert.False(Find("panelLogin").activeSelf);
        Assert.False(Find("panelInputLogin").activeSelf);
    }

    [Fact]
    public void TheLegacyPanelLogsInWithReturnAndItsButtonsWork()
    {
        Host("click btnRegister");
        Assert.True(Find("panelNewAccount").activeSelf);
        Host("click btnCancelNewAccount");
        Assert.True(Find("panelLogin").activeSelf);
        Host("type inputLogin rook");
        Host("type inputPass secret2");
        // Return submits the typed login and password; after the wait, level 3 confirms which
        // seeded account was logged in.
        Engine.PressKey(KeyCode.Return);
        Until(() => phpLogin.logged);
        Assert.Equal(3, phpLogin.curLevel);
        Assert.False(Find("panelLogin").activeSelf);
        // Logout shows the legacy panel again so its guest button can be clicked.
        Page("logout");
        Host("click btnPlayAsGuest");
        Assert.True(phpLogin.isGuest);
    }

    [Fact]
    public void NicknameEditsShowAndAnEmptyOneChangesNothing()
    {
        Page("edit-nickname", "{\"value\":\"Z\\ted\"}");
        Page("edit-nickname", "{\"value\":\"\"}");
        Frames(1);
        Assert.Equal("\"Z\\u0009ed\"", Published("player.nickname"));
        Assert.Equal("Z\ted", Find("nicknameInput").GetComponent<InputField>().text);
    }

    [Fact]
    public void AChosenFlagShowsAndIsSavedOnTheAccount()
    {
        LogIn("rook", "secret2");
        Page("choose-flag", "{\"code\":\"DE\"}");
        // The three-letter code is not taken, so the two-letter flag sent before it stays.
        Page("choose-flag", "{\"code\":\"DEU\"}");
        Frames(1);
        Assert.Equal("\"DE\"", Published("player.flag"));
        // The country is polled until the server's login reply carries it.
        Until(() => ToServer("login", "login=rook&password=secret2").Contains("\"country\":\"DE\""));
    }

    [Fact]
    public void ANewerVersionGatesAndOpensItsDownload()
    {
        LogIn("ace", "secret1");
        Frames(1);
        Assert.Equal("{\"required\":true,\"newestVersion\":9,\"downloadUrl\":\"https://dl.example/v9\"}", Published("auth.versionGate"));
        // Without a url the server's advertised link is opened; with one the given url is opened,
        // and both show up as OpenURL lines.
        Page("open-download-url");
        Page("open-download-url", "{\"url\":\"https://other.example\"}");
        Assert.Contains("OpenURL https://dl.example/v9\n", Output);
        Assert.Contains("OpenURL https://other.example\n", Output);
    }

    [Fact]
    public void ShortPasswordsWrongPasswordsAndTakenLoginsAreRefused()
    {
        // A three-character password gets the missing-password message from the login button and a
        // length message from the new-account form.
        Host("type inputPass abc");
        Host("click btnLogin");
        Assert.Equal("Please enter your Password!", phpLogin.s.formText);
        Host("click btnRegister");
        Host("click btnCreateNewAccount");
        Assert.StartsWith("PROBLEM!\nPassword must be at least 5", phpLogin.s.formText);
        // The local refusal clears lockForms, so the forms stay usable with no server reply
        // involved.
        Assert.False(phpLogin.lockForms);
        Page("cancel-new-account");
        // A wrong password leaves phpLogin logged out and puts the server's refusal into txtInfo.
        LogIn("ace", "wrong-password");
        Frames(1);
        Assert.False(phpLogin.logged);
        Assert.Equal("Wrong login or password.", Text("txtInfo"));
        // This login already exists in the seed accounts, so registering it is refused; Until
        // waits on lockForms for the server's answer.
        Page("register", "{\"username\":\"rook\",\"password\":\"pass12345\"}");
        Until(() => !phpLogin.lockForms);
        Assert.False(phpLogin.logged);
        Assert.Equal("That login is already taken.", phpLogin.s.formText);
    }
}
