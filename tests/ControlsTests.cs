/*
 * Drives Lobby, Garage and BuyMaps controls through host input lines and direct calls, then checks
 * volume, sprites, prefs, material colours, cursor output and scene changes. Restart in the middle
 * of a test resets the game's statics but keeps the prefs file, so saved state such as AudioVol
 * and owned land carries over to the next Load.
 */
using Martian;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ControlsTests : GameTest
{
    /// <summary>
    /// Both helpers look the object up again on each call, so they read whatever the current scene
    /// holds under that name.
    /// </summary>
    static string Sprite(string name) => Find(name).GetComponent<Image>().sprite.name;
    static Text Label(string name) => Find(name).GetComponent<Text>();

    [Fact]
    public void MuteTogglesTheVolumeAndSpriteKeepsAudioVolAndSurvivesARestart()
    {
        Load("Lobby");
        Host("click MuteBtn");
        // Muting stores -1 in AudioVol, not 0; that stored value is what a later load reads back
        // as muted.
        Assert.Equal((0f, "soundOff", -1f), (AudioListener.volume, Sprite("MuteBtn"), PlayerPrefs.GetFloat("AudioVol")));
        Restart();
        Load("Lobby");
        Assert.Equal((0f, "soundOff"), (AudioListener.volume, Sprite("MuteBtn")));
        AudioToggle.s.ToggleMute();
        Assert.Equal((1f, "soundOn", 1f), (AudioListener.volume, Sprite("MuteBtn"), PlayerPrefs.GetFloat("AudioVol")));
        // The Image is taken from the Lobby; after the Garage loads, a further toggle leaves it at
        // soundOn, so the toggle does not reach the button of the scene that was left.
        var image = Find("MuteBtn").GetComponent<Image>();
        Load("Garage");
        AudioToggle.s.ToggleMute();
        Assert.Equal("soundOn", image.sprite.name);
    }

    [Fact]
    public void TheMuteStateIsReadBackFromAudioVol()
    {
        // Each pair is a stored AudioVol and the volume expected after loading: -1 reads as muted,
        // while both 1 and 0 give full volume.
        foreach (var (stored, volume) in new[] { (-1f, 0f), (1f, 1f), (0f, 1f) })
        {
            Restart();
            PlayerPrefs.SetFloat("AudioVol", stored);
            Load("Lobby");
            Assert.Equal(volume, AudioListener.volume);
        }
    }

    [Fact]
    public void TheSponsorButtonBrightensDimsOpensItsSiteAndLeavesSponsoredMaps()
    {
        Load("Lobby");
        var material = Find("SponsorBtn").GetComponent<Renderer>().material;
        Host("hover SponsorBtn");
        Assert.Equal(Color.white, material.color);
        Host("leave SponsorBtn");
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f), material.color);
        Host("click SponsorBtn");
        // The click is seen only as an OpenURL line in the captured console output.
        Assert.Contains("OpenURL https://sponsor-site.example\n", Output);
        // With a sponsor set in the settings, Desert is expected to come up with no SponsorBtn;
        // LoadScene is called directly, so serverUrl is not rewritten.
        GameData.s.settings.sponsor = "ads.example";
        Engine.LoadScene("Desert");
        Frames(1);
        Assert.Null(Find("SponsorBtn"));
    }

    [Fact]
    public void HoverSetsTheHoverCursorOnlyOnInteractableButtons()
    {
        Load("Lobby");
        Host("hover btnLogin");
        Host("leave btnLogin");
        Assert.EndsWith("Cursor cursorHover\n[device] Cursor default\n", Output);
        Find("btnLogin").GetComponent<Button>().interactable = false;
        // The length is recorded so the next hover can be shown to write nothing at all once the
        // button is not interactable.
        int length = Output.Length;
        Host("hover btnLogin");
        Assert.Equal(length, Output.Length);
    }

    [Fact]
    public void AffordableLandIsBoughtThenFarmLoadsAndOwnedLandLoadsItAtOnce()
    {
        Load("BuyMaps");
        Assert.Equal("_Net Worth_\n$25,000", Label("playerNetWorthTxt").text);
        Host("click BuyMap5");
        Assert.Equal("You Purchased\n5 Acres!", Label("purchasedTxt").text);
        Assert.True(Find("purchasedTxt").activeInHierarchy);
        // Eighteen 0.05 s frames after the click (0.9 s) still leave BuyMaps showing and three
        // more (1.05 s) reach Farm, so the purchase message stays up for between 0.9 and 1.05 s of
        // stepped time.
        Frames(18);
        Assert.Equal("BuyMaps", Engine.sceneName);
        Frames(3);
        Assert.Equal("Farm", Engine.sceneName);
        Restart();
        Load("BuyMaps");
        // The purchase survived Restart through the prefs file: $25,000 less the 5-acre price
        // leaves $20,000, and the owned land's text no longer shows a price.
        Assert.Equal("You have $20,000", Label("playerBucksTxt").text);
        Assert.Equal("5 Acres\n", Label("BuyMap5Text").text);
        Host("click BuyMap5");
        Frames(1);
        Assert.Equal("Farm", Engine.sceneName);
    }

    [Fact]
    public void OwnedLandStaysClickableWhileUnaffordableLandIsRedAndDisabled()
    {
        Load("BuyMaps");
        // Bucks and owned land are set from code, then the scene is loaded again so its buttons
        // are built from the new values.
        ClientData.s.Bucks = 8000;
        ClientData.s.ownMap(25);
        Load("BuyMaps");
        Assert.False(Find("BuyMap10").GetComponent<Button>().interactable);
        Assert.Equal(Color.red, Label("BuyMap10Text").color);
        Host("click BuyMap10");
        Frames(1);
        Assert.Equal("BuyMaps", Engine.sceneName);
        Host("click BuyMap25");
        Frames(1);
        Assert.Equal("Farm", Engine.sceneName);
    }
}
