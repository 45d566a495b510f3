/*
 * Checks that losing the game-server connection in the Lobby hides the login form behind an info
 * box, and that a server restarted on the same port brings the form back.
 */
using Martian;
using UnityEngine.UI;
using Xunit;

public class ConnectionTests : GameTest
{
    [Fact]
    public void ALostConnectionShowsConnectingAndItsReturnShowsTheLoginForm()
    {
        Server();
        Load("Lobby");
        Until(() => Find("panelLogin").activeSelf);
        // The port is kept before stopping so the restarted server listens where the game already
        // points; Server() with no port would pick a new free one.
        int port = PhotonNetwork.PhotonServerSettings.ServerPort;
        StopServer();
        Until(() => NetworkStatus.status == NetStatus.NotConnected);
        Assert.False(Find("panelLogin").activeSelf);
        Assert.False(Find("panelInputLogin").activeSelf);
        Assert.True(Find("panelInfoBox").activeSelf);
        Assert.True(Find("LoginPanel").GetComponent<Image>().enabled);
        Server(port);
        Until(() => Find("panelLogin").activeSelf);
        Assert.True(Find("panelInputPass").activeSelf);
        Assert.Equal("Please Login or Create an Account", Find("txtInfo").GetComponent<Text>().text);
    }
}
