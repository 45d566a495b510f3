/*
 * Tests the Lobby's room list, the create-room form and joining, with the player logged in by the
 * constructor and a server started with a news file. Rooms from other games are posted straight to
 * the server's rooms/create route, then read back through PhotonNetwork's room list and the
 * bridge's lobby.rooms state. Both create and join go through the Garage first; garage-go then
 * makes or joins the Photon room and loads its map.
 */
using System.Linq;
using Martian;
using UnityEngine;
using Xunit;

public class RoomsTests : GameTest
{
    public RoomsTests()
    {
        Server(0, "--news", "news.txt");
        Load("Lobby");
        LogIn("ace", "secret1");
    }

    // A room as another running game's Photon client makes it.
    void OtherGamesRoom(string name, string map, int netVersion, int minLevel = 0, int maxPlayers = 10)
    {
        // Props use the server's typed form, each value paired with its type name; minLevel is
        // added only when above zero, so a room created without it has no level gate.
        string props = $"\"levelName\":{{\"t\":\"String\",\"v\":\"{map}\"}},\"netVersion\":{{\"t\":\"Int32\",\"v\":{netVersion}}}," +
            "\"displayId\":{\"t\":\"Int32\",\"v\":4321},\"roomNicknames\":{\"t\":\"String\",\"v\":\"Bob,,Al\"}" +
            (minLevel > 0 ? $",\"minLevel\":{{\"t\":\"Int32\",\"v\":{minLevel}}}" : "");
        ToServer("rooms/create", $"{{\"name\":\"{name}\",\"maxPlayers\":{maxPlayers},\"visible\":true,\"props\":{{{props}}}}}", "application/json");
    }

    [Fact]
    public void TheListShowsOtherGamesRoomsAndLeavesOutUnknownMapsAndOtherVersions()
    {
        OtherGamesRoom("bobs", "Desert", 1);
        OtherGamesRoom("pros", "Forest", 2, 20);
        OtherGamesRoom("atlantis", "Atlantis", 1);
        OtherGamesRoom("old", "Desert", 0);
        // All four rooms reach PhotonNetwork's list, but only two are published: Atlantis is not a
        // known map and old carries netVersion 0, while versions 1 and 2 both pass; maxPlayers
        // shows 8 although 10 was sent.
        Until(() => PhotonNetwork.GetRoomList().Length == 4);
        Frames(1);
        Assert.Equal("[{\"id\":\"bobs\",\"label\":\"4321\",\"map\":\"Desert\",\"players\":1,\"maxPlayers\":8,\"full\":false,\"locked\":false," +
            "\"minLevel\":0,\"maxLevel\":-1,\"levelReq\":\"\",\"playerList\":[{\"nickname\":\"Bob\"}]},{\"id\":\"pros\",\"label\":\"4321\"," +
            "\"map\":\"Forest\",\"players\":1,\"maxPlayers\":8,\"full\":false,\"locked\":true,\"minLevel\":20,\"maxLevel\":-1," +
            "\"levelReq\":\"Lv 20+\",\"playerList\":[{\"nickname\":\"Bob\"}]}]", Published("lobby.rooms"));
        // Four rooms with one player each make 4, counting the two rooms left out of the published
        // list.
        Assert.Equal("4", Published("lobby.totalPlayers"));
        Frames(12);
        // The mixer lines are checked only after twelve more frames (0.6 s of stepped time).
        Assert.Contains("Mixer LobbyMixer arousal = 0.2\n", Output);
        Assert.Contains("Mixer LobbyMixer valence = 0.22\n", Output);
    }

    [Fact]
    public void TheCreateFormClampsItsValuesAndKeepsThemWithoutAPayloadValue()
    {
        // Map index 9 comes back as 2; min level 50 drops to the player's level 11 and max level 5
        // is raised to that min; the empty min-level payload keeps 11.
        Page("set-room-map", "{\"mapIndex\":9}");
        Page("set-room-min-level", "{\"value\":50}");
        Page("set-room-max-level", "{\"value\":5}");
        Page("set-room-trees", "{\"enabled\":true}");
        Page("set-room-private", "{\"enabled\":true}");
        Page("set-room-name", "{\"value\":\"aces\"}");
        Page("set-room-min-level", "{}");
        Frames(1);
        Assert.Equal("2", Published("createRoom.selectedMap"));
        Assert.Equal("11", Published("createRoom.minLevel"));
        Assert.Equal("11", Published("createRoom.maxLevel"));
        Assert.Equal("true", Published("createRoom.treesEnabled"));
        Assert.Equal("true", Published("createRoom.private"));
        Assert.Equal("\"aces\"", Published("createRoom.roomName"));
        // A max level of 0 is stored as -1, the value the room list shows as no upper limit;
        // typing 3 in the legacy field sets the min level and the field keeps that text.
        Page("set-room-max-level", "{\"value\":0}");
        Host("type inputMinLevel 3");
        Frames(1);
        Assert.Equal(-1, MainMenu.s.CreateRoomMaxLevel);
        Assert.Equal(3, MainMenu.s.CreateRoomMinLevel);
        Assert.Equal("3", Find("inputMinLevel").GetComponent<UnityEngine.UI.InputField>().text);
    }

    [Fact]
    public void CreateOpensTheGarageAndGoCreatesAHiddenPrivateRoomAndLoadsItsMap()
    {
        // create-room goes only as far as the Garage; the Photon room is made by garage-go.
        Page("create-room", "{\"mapIndex\":1,\"minLevel\":4,\"private\":true}");
        Frames(1);
        Assert.Equal("Garage", Engine.sceneName);
        Page("garage-go");
        Until(() => Engine.sceneName == "Forest");
        var props = PhotonNetwork.room.CustomProperties;
        // The room carries the map, min level, netVersion 2 and the creator's nickname; displayId
        // is four digits and maxLevel is unset.
        Assert.Equal(("Forest", 4, 2, "Ace"), ((string)props["levelName"], (int)props["minLevel"], (int)props["netVersion"], (string)props["roomNicknames"]));
        Assert.InRange((int)props["displayId"], 1000, 9999);
        Assert.Null(props["maxLevel"]);
        // The private room is hidden, so the server's public list stays empty.
        Assert.Equal("[]", ToServer("rooms"));
        Assert.Contains("Sound createRoom", Output);
    }

    [Fact]
    public void JoinOpensTheGarageAndGoJoinsOrGoesBackToTheLobby()
    {
        OtherGamesRoom("bobs", "Desert", 1);
        Until(() => PhotonNetwork.GetRoomList().Length == 1);
        Page("join-room", "{\"id\":\"bobs\",\"map\":\"Desert\"}");
        Frames(1);
        Host("click GoBtn");
        Until(() => Engine.sceneName == "Desert");
        // Joining appends the player's nickname to the room's comma-separated list, keeping the
        // empty entry already there.
        Assert.Equal("Bob,,Al,Ace", PhotonNetwork.room.CustomProperties["roomNicknames"]);
        Assert.Contains("Sound joinRoom", Output);
        Engine.LoadScene("Lobby");
        // A room id the server does not know makes garage-go return to the Lobby instead of
        // loading the map.
        Page("join-room", "{\"id\":\"gone\",\"map\":\"Desert\"}");
        Frames(1);
        Page("garage-go");
        Until(() => Engine.sceneName == "Lobby");
    }

    [Fact]
    public void AJoinUnderTheRoomsMinLevelIsRefused()
    {
        OtherGamesRoom("pros", "Forest", 2, 20);
        Until(() => PhotonNetwork.GetRoomList().Length == 1);
        Page("join-room", "{\"id\":\"pros\",\"map\":\"Forest\"}");
        Frames(1);
        // The player is at level 11, under the room's 20, so the join is logged as blocked and the
        // Garage never loads.
        Assert.Contains("join-room 'pros' BLOCKED by level gate (curLevel 11 < minLevel 20)", Output);
        Assert.Equal("Lobby", Engine.sceneName);
    }

    [Fact]
    public void TabsLeadersAndNewsArePublished()
    {
        // set-tab and set-filter both write lobby.tab, and each tab change plays a sound.
        Page("set-tab", "{\"tab\":\"Rooms\"}");
        Frames(1);
        Assert.Equal("\"Rooms\"", Published("lobby.tab"));
        Page("set-filter", "{\"tab\":\"Private\"}");
        Frames(1);
        Assert.Equal("\"Private\"", Published("lobby.tab"));
        Assert.Contains("Sound tabChange", Output);
        Assert.Contains("Sound login", Output);
        // Leaders arrive ranked from the server with their xp and level, and each line of the news
        // file becomes one element.
        Assert.StartsWith("[{\"rank\":1,\"nickname\":\"Ace\",\"xp\":520,\"level\":11},{\"rank\":2,\"nickname\":\"Rook\"", Published("lobby.leaders"));
        Assert.Equal("[{\"line\":\"Welcome!\"},{\"line\":\"Double xp.\"}]", Published("lobby.newsLines"));
    }
}
