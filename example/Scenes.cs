// The host's scenes: each built from the game's real components, wired as the Unity scene wires them,
// with placeholder art (blank sprites, textures and named clips).
using System;
using System.Reflection;
using Martian;
using Martian.UI;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>
/// Each builder creates objects by name, and Program's commands find them by those names, so
/// renaming an object changes the command that reaches it.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The maps come from a new Settings, so the map scenes follow the default map list and not a
    /// list set on a GameData in a scene.
    /// </summary>
    public static readonly GameData.MapInfo[] maps = new GameData.Settings().maps;

    /// <summary>Registers Lobby, Garage, a scene per map, BuyMaps and Farm, in that order.</summary>
    public static void Register()
    {
        Engine.AddScene("Lobby", Lobby);
        Engine.AddScene("Garage", Garage);
        // Every map scene is built by the same Map builder; only the registered name differs.
        foreach (var map in maps) Engine.AddScene(map.name, Map);
        Engine.AddScene("BuyMaps", BuyMaps);
        // Farm holds a single empty object named Farm.
        Engine.AddScene("Farm", () => Go("Farm"));
    }

    static void Lobby()
    {
        // All the managers sit on one object, so when Game keeps or destroys that object they are
        // kept or destroyed together.
        var managers = Go("Managers");
        managers.AddComponent<Game>().cursorHover = Art<Texture2D>("cursorHover");
        var data = managers.AddComponent<GameData>();
        // One tank object is made for each entry in reqLevelCars. The tanks are made children of
        // Managers so they share its lifetime, and they start inactive. For example, the default
        // {1,3,6,10} gives Tank0 to Tank3.
        data.settings.carPrefabs = new GameObject[data.settings.reqLevelCars.Length];
        for (int i = 0; i < data.settings.carPrefabs.Length; i++)
        {
            data.settings.carPrefabs[i] = Go("Tank" + i, managers.transform);
            data.settings.carPrefabs[i].SetActive(false);
        }
        managers.AddComponent<phpLogin>();
        managers.AddComponent<MainMenu>();
        managers.AddComponent<NetworkStatus>();
        managers.AddComponent<WebGLPageBridge>();
        managers.AddComponent<AudioToggle>();
        managers.AddComponent<AudioSource>();
        var sfx = managers.AddComponent<UiSfxDirector>();
        sfx.joinRoomClip = Art<AudioClip>("joinRoom");
        sfx.createRoomClip = Art<AudioClip>("createRoom");
        sfx.tabChangeClip = Art<AudioClip>("tabChange");
        sfx.loginClip = Art<AudioClip>("login");
        managers.AddComponent<PlayerActionTracking>();
        Go("Main Camera").AddComponent<Camera>();

        var canvas = Go("Canvas").AddComponent<Canvas>();
        var splash = Add<SplashUI>("SplashUI", canvas.transform);
        splash.newsText = Label("newsText", splash.transform);
        splash.nicknameInput = Field("nicknameInput", splash.transform);

        // Each LoginPanel field is set to an object named like the field, so commands can reach it
        // by that name.
        var login = Go("LoginPanel", canvas.transform);
        login.AddComponent<Image>();
        var panel = login.AddComponent<LoginPanel>();
        panel.panelInfoBox = Go("panelInfoBox", login.transform);
        panel.txtInfo = Label("txtInfo", panel.panelInfoBox.transform);
        panel.panelInputLogin = Go("panelInputLogin", login.transform);
        panel.inputLogin = Field("inputLogin", panel.panelInputLogin.transform);
        panel.panelInputPass = Go("panelInputPass", login.transform);
        panel.inputPass = Field("inputPass", panel.panelInputPass.transform);
        panel.panelLogin = Go("panelLogin", login.transform);
        panel.btnLogin = Btn("btnLogin", panel.panelLogin.transform);
        panel.btnRegister = Btn("btnRegister", panel.panelLogin.transform);
        panel.btnPlayAsGuest = Btn("btnPlayAsGuest", panel.panelLogin.transform);
        panel.panelNewAccount = Go("panelNewAccount", login.transform);
        panel.inputNickname = Field("inputNickname", panel.panelNewAccount.transform);
        panel.btnCreateNewAccount = Btn("btnCreateNewAccount", panel.panelNewAccount.transform);
        panel.btnCancelNewAccount = Btn("btnCancelNewAccount", panel.panelNewAccount.transform);
        panel.lockFormsObj = Go("lockFormsObj", login.transform);

        // MuteBtn goes on an object built by Btn, so it has the Image, Button and Text child that
        // Btn adds.
        var mute = Btn("MuteBtn", canvas.transform).gameObject.AddComponent<MuteBtn>();
        mute.onSprite = Art<Sprite>("soundOn");
        mute.offSprite = Art<Sprite>("soundOff");

        // The bridge sits outside the canvas and is handed the canvas through legacyCanvas.
        Add<LobbyUIBridge>("LobbyUIBridge").legacyCanvas = canvas;
        Add<SuperChat>("SuperChat");
        Add<LobbyMusicDirector>("LobbyMusicDirector").mixer = Art<AudioMixer>("LobbyMixer");

        // The level inputs pass themselves to ReqLevelInput when an edit ends. For example, "type
        // inputMinLevel 5" sets the text and then calls setRoomMinLevel with that field.
        var levels = Add<ReqLevelInput>("ReqLevelInput", canvas.transform);
        var min = Field("inputMinLevel", levels.transform);
        min.onEndEdit.AddListener(_ => levels.setRoomMinLevel(min));
        var max = Field("inputMaxLevel", levels.transform);
        max.onEndEdit.AddListener(_ => levels.setRoomMaxLevel(max));

        // The Lobby and each map scene get the same sponsor button.
        Sponsor();
        // lockedTxt is a sibling under the canvas, not a child of the button.
        Btn("CreateMapBtn", canvas.transform).gameObject.AddComponent<CreateMapBtn>().lockedTxt = Label("lockedTxt", canvas.transform);
    }

    static void Garage()
    {
        Go("Main Camera").AddComponent<Camera>();
        var ui = Add<GarageUI>("GarageUI");
        ui.loadingObj = Go("loadingObj", ui.transform);
        // loadingObj starts hidden.
        ui.loadingObj.SetActive(false);
        ui.upgradesPanel = Go("upgradesPanel", ui.transform);
        // Clicking LobbyBtn calls exitToLobby.
        Btn("LobbyBtn", ui.transform).onClick.AddListener(ui.exitToLobby);

        var canvas = Go("Canvas");
        canvas.AddComponent<Canvas>();
        // The nav object is created with a RectTransform from the start, in place of a plain
        // Transform.
        var nav = Go("GarageNavCanvas", canvas.transform, typeof(RectTransform)).AddComponent<GarageNavCanvas>();
        // The sprites and the click sound are non-public instance fields, set by name through
        // reflection. If a field is renamed, GetField returns null and SetValue throws when the
        // Garage loads.
        foreach (var sprite in new[] { "circleNormal", "circleHover", "arrowGlyph", "goGlyph" })
            typeof(GarageNavCanvas).GetField(sprite, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(nav, Art<Sprite>(sprite));
        typeof(GarageNavCanvas).GetField("clickSnd", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(nav, Art<AudioClip>("click"));

        Add<GarageUIBridge>("GarageUIBridge");
        Add<UpgradesUI>("UpgradesUI");
    }

    static void Map()
    {
        // The panel is created with a RectTransform and has no parent.
        Go("InstructionsPanel", null, typeof(RectTransform)).AddComponent<InstructionsPanel>();
        Sponsor();
    }

    static void BuyMaps()
    {
        // ClientData and LoadScene each set their static s in Awake.
        Add<ClientData>("ClientData");
        Add<LoadScene>("LoadScene");
        var panel = Add<BuyMapsPanel>("BuyMapsPanel");
        panel.playerBucksTxt = Label("playerBucksTxt", panel.transform);
        panel.playerNetWorthTxt = Label("playerNetWorthTxt", panel.transform);
        panel.purchasedPanel = Go("purchasedPanel", panel.transform);
        Label("purchasedTxt", panel.purchasedPanel.transform);
        // The purchased panel is hidden after its label is added.
        panel.purchasedPanel.SetActive(false);
        // Each pair makes a button named "BuyMap" plus its size: BuyMap5 costs 5000, BuyMap10
        // costs 9000 and BuyMap25 costs 20000.
        foreach (var (size, price) in new[] { (5, 5000), (10, 9000), (25, 20000) })
        {
            var btn = Btn("BuyMap" + size, panel.transform);
            btn.gameObject.AddComponent<ButtonTextPointer>();
            var buy = btn.gameObject.AddComponent<BuyMapBtn>();
            buy.size = size;
            buy.price = price;
        }
    }

    /// <summary>
    /// The button has a Renderer, whose material color Show reports, and an AudioSource next to the
    /// hover and beep clips.
    /// </summary>
    static void Sponsor()
    {
        var go = Go("SponsorBtn");
        go.AddComponent<Renderer>();
        go.AddComponent<AudioSource>();
        var link = go.AddComponent<BtnSponsorLink>();
        link.soundhover = Art<AudioClip>("hover");
        link.beep = Art<AudioClip>("beep");
    }

    /// <summary>
    /// The extra types are added as the object is created. SetParent with false keeps the local
    /// position, rotation and scale.
    /// </summary>
    static GameObject Go(string name, Transform parent = null, params Type[] types)
    {
        var go = new GameObject(name, types);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    static T Add<T>(string name, Transform parent = null) where T : Component => Go(name, parent).AddComponent<T>();

    /// <summary>
    /// The art object is a new instance with only its name set, so T needs a parameterless
    /// constructor.
    /// </summary>
    static T Art<T>(string name) where T : UnityEngine.Object, new() => new T { name = name };

    static Text Label(string name, Transform parent) => Add<Text>(name, parent);

    /// <summary>
    /// The field's text component is a child Text named after the field plus "Text", and Show reads
    /// the field's text through it.
    /// </summary>
    static InputField Field(string name, Transform parent)
    {
        var field = Add<InputField>(name, parent);
        field.textComponent = Label(name + "Text", field.transform);
        return field;
    }

    // A Button with its Image, a Text child, and the hover cursor.
    static Button Btn(string name, Transform parent)
    {
        var go = Go(name, parent);
        var image = go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        button.targetGraphic = image;
        go.AddComponent<PointerEventsController>();
        Label(name + "Text", go.transform);
        return button;
    }
}
