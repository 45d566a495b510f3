/*
 * Tests the Garage reached by logging in through the page and creating a room, each test starting
 * from the constructor's state: a logged-in player in the Garage for map 0. Page commands and host
 * clicks change the tank choice, upgrades and navigation, while the checks read the bridge's
 * published JSON, the game's static state and the account as the server stores it.
 */
using System.Linq;
using Martian;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GarageTests : GameTest
{
    /// <summary>
    /// The two frames after create-room let the Garage scene load and its bridge publish before any
    /// test body runs.
    /// </summary>
    public GarageTests()
    {
        Server();
        Load("Lobby");
        LogIn("ace", "secret1");
        Page("create-room", "{\"mapIndex\":0}");
        Frames(2);
    }

    [Fact]
    public void TheBridgePublishesTanksCreditsLocksAndUpgrades()
    {
        Assert.Equal("Garage", Engine.sceneName);
        Assert.Equal("1500", Published("garage.credits"));
        Assert.Contains("{\"index\":3,\"reqLevel\":10,\"reqRank\":2,\"selected\":false,\"dirty\":false,\"locked\":true,\"lockMessage\":\"Reach rank 2 to unlock this tank\"}", Published("garage.tanks"));
        Assert.Equal("false", Published("garage.locked"));
        Assert.StartsWith("[{\"index\":0,\"level\":0,\"cost\":100,\"sale\":0,\"maxed\":false,\"canBuy\":true,\"canSell\":false},", Published("garage.upgrades"));
    }

    [Fact]
    public void TheChoiceWrapsDimsGoWhileLockedAndIsKeptAcrossARestart()
    {
        // The index 2.6 ends up as tank 3; stepping forward from 3 wraps to 0 and PreviousBtn
        // wraps back to 3, so four tanks are in the cycle.
        Page("select-tank", "{\"index\":2.6}");
        Assert.Equal(3, Game.chosenCarNum);
        Page("garage-nav", "{\"dir\":1}");
        Assert.Equal(0, Game.chosenCarNum);
        Host("click PreviousBtn");
        Frames(1);
        Assert.Equal(3, Game.chosenCarNum);
        Assert.Equal("true", Published("garage.locked"));
        // Tank 3 is locked for this account, so the Go button's image is dimmed to alpha 0.4.
        Assert.Equal(0.4f, Find("GoBtn").transform.GetChild(0).GetComponent<Image>().color.a);
        Assert.Contains("Sound click", Output);
        // Restart resets statics but keeps the prefs file, so the chosen tank must come back from
        // there when the Lobby loads.
        Restart();
        Load("Lobby");
        Assert.Equal(3, Game.chosenCarNum);
    }

    [Fact]
    public void GoShowsLoadingHidesTheButtonsThenLoadsTheMapAndALockedTankGoesNowhere()
    {
        Page("select-tank", "{\"index\":3}");
        // With locked tank 3 chosen, garage-go has no visible effect and the loading object stays
        // hidden.
        Page("garage-go");
        Assert.False(Find("loadingObj").activeSelf);
        Page("select-tank", "{\"index\":0}");
        Host("click GoBtn");
        Assert.True(Find("loadingObj").activeSelf);
        Assert.False(Find("upgradesPanel").activeSelf);
        Assert.False(Find("NextBtn").activeSelf);
        // Thirty frames (1.5 s of stepped time) still leave the Garage showing; the map load is
        // then waited for with Until rather than a fixed frame count.
        Frames(30);
        Assert.Equal("Garage", Engine.sceneName);
        Until(() => Engine.sceneName == "Desert");
    }

    [Fact]
    public void TheLegacyGoLoadsTheMapWhereThereIsNoNavCanvas()
    {
        // Destroying the Canvas removes the navigation buttons, so the bare btn_garage_Go
        // component alone has to answer garage-go.
        Object.DestroyImmediate(Find("Canvas"));
        new GameObject("GoMesh").AddComponent<btn_garage_Go>();
        Page("garage-go");
        Until(() => Engine.sceneName == "Desert");
    }

    [Fact]
    public void UpgradesMoveTheCreditsByCostAndSaleAndTheServerKeepsThem()
    {
        // Page upgrade index i is read back at pref slot i+1 (index 1 at slot 2 here); the new
        // balance is then polled from the server's login reply until it arrives there.
        Page("buy-upgrade", "{\"index\":1}");
        Page("buy-upgrade", "{\"index\":1}");
        Page("sell-upgrade", "{\"index\":1}");
        Assert.Equal(1, phpLogin.getUpgradePref(0, 2));
        Assert.Equal(1400, phpLogin.curMotorBucks);
        Until(() => ToServer("login", "login=ace&password=secret1").Contains("\"motorBucks\":1400"));
        Frames(1);
        // Splitting on "}," makes element 1 the second upgrade's row, which must now show level 1
        // with its next cost and sale.
        Assert.StartsWith("{\"index\":1,\"level\":1,\"cost\":200,\"sale\":100,", Published("garage.upgrades").Split("},")[1]);
    }

    [Fact]
    public void NoBuyPastTheMaxOrWithoutCreditsAndNoSaleAtLevelZero()
    {
        // Slot 1 holds page index 0, set here to level 5 so its buy is refused; index 2 is at
        // level 0, so its sale is refused and the credits stay at 1500.
        phpLogin.setUpgradePref(0, 1, 5);
        Page("buy-upgrade", "{\"index\":0}");
        Page("sell-upgrade", "{\"index\":2}");
        Assert.Equal(1500, phpLogin.curMotorBucks);
        // 99 credits is one under the 100 shown for upgrade 0 at level 0, and the buy of index 2
        // leaves both its level and the credits unchanged.
        phpLogin.curMotorBucks = 99;
        Page("buy-upgrade", "{\"index\":2}");
        Assert.Equal((0, 99), (phpLogin.getUpgradePref(0, 3), phpLogin.curMotorBucks));
    }

    [Fact]
    public void BackToTheLobbyIsTrackedAndKeepsOneSetOfManagers()
    {
        Host("click LobbyBtn");
        Frames(2);
        Assert.Equal("Lobby", Engine.sceneName);
        // Single() also asserts that exactly one tracked action was recorded on the way back.
        Assert.Equal(PlayerActionTracking.ActionType.ClickedReturnToLobbyFromGarage, PlayerActionTracking.s.actions.Single().Key);
        // Game and phpLogin must each exist once after the Lobby reloads, so the managers already
        // present are not duplicated.
        Assert.Single(Object.FindObjectsOfType<Game>());
        Assert.Single(Object.FindObjectsOfType<phpLogin>());
        Assert.False(Find("panelLogin").activeSelf);
    }

    [Fact]
    public void TheInstructionsShrinkAwayAfterAKeyAndStayWhileNoneComes()
    {
        // Moon is loaded directly; forty frames (2 s) with no key keep the panel up, then after a
        // key five 0.1 s frames shrink it below half scale and two more hide it.
        Engine.LoadScene("Moon");
        Frames(40);
        Assert.True(Find("InstructionsPanel").activeSelf);
        Engine.PressKey(KeyCode.LeftShift);
        Frames(5, 0.1f);
        Assert.True(Find("InstructionsPanel").transform.localScale.x < 0.5f);
        Frames(2, 0.1f);
        Assert.False(Find("InstructionsPanel").activeSelf);
    }
}
