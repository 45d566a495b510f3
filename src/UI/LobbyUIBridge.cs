/*
 * Publishes lobby, login, room-browser, create-room, chat, leaderboard and news state to a browser
 * overlay, and applies the commands that overlay sends back. On Start, and then at most twenty
 * times a second, PublishAll clears a shared frame dictionary and has each Stage method write
 * path-to-JSON-fragment entries into it. FlushFrame then compares that frame with the last values
 * sent and forwards only the changed paths, as one numbered stateUpdate envelope through the page
 * transport. Incoming text goes through HandleCommand, which parses the envelope, picks a handler
 * by command name and lets that handler call into the menu, login, chat and game-data singletons.
 * Those handlers change values that the next publish reads back, so the overlay sees the effect of
 * its own command on the following cycle.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Martian.QA;

namespace Martian.UI
{
    /// <summary>
    /// Runtime bridge between Unity game state and the React lobby overlay.
    /// Unity sends bounded unity.ui.* JSON envelopes through WebGLPageTransport;
    /// React sends command envelopes back, which arrive at HandleCommand.
    ///
    /// The "hideLegacyCanvas" gate must stay off until every interactive control
    /// has a React twin.
    /// </summary>
    public class LobbyUIBridge : MonoBehaviour
    {
        /// <summary>
        /// Static handle set in Awake; if there is more than one instance, the one that woke last
        /// is the one held here.
        /// </summary>
        public static LobbyUIBridge s;

        [Tooltip("Canvas root to hide when the ReactUI overlay is active (WebGL builds only).")]
        public Canvas legacyCanvas;

        [Tooltip(
            "Gate: only hide the WHOLE legacy lobby canvas once EVERY interactive " +
            "control has a rendering, parity-verified React twin. So far only " +
            "the tab-rail + login buttons + player-info readouts render in React; the room list, " +
            "create-room form, login INPUT fields, chat, leaders/news, flag/reticle/buy-maps, and " +
            "garage still live ONLY on the legacy canvas. A blanket hide now would LOSE them. Leave " +
            "this OFF until the overhaul reaches full parity.")]
        public bool hideLegacyCanvas;

        /// <summary>
        /// Publish rate cap; Awake turns it into a 0.05-second interval between publishes.
        /// </summary>
        private const float PublishHz = 20f;
        /// <summary>
        /// Sent unchanged as sessionId in every stateUpdate envelope.
        /// </summary>
        private const string SessionId = "tankoff-lobby";
        // Lobby phases reported to React. "login" until the player is logged in, "lobby" after.
        private const string PhaseLogin = "login";
        private const string PhaseLobby = "lobby";
        private const string PhaseGarage = "garage";
        /// <summary>
        /// Serialized value last sent for each path. FlushFrame compares against it, and
        /// InvalidatePublishedState empties it so that every path counts as changed again.
        /// </summary>
        private readonly Dictionary<string, string> _lastByPath = new Dictionary<string, string>();
        /// <summary>
        /// Scratch map that the Stage methods fill during one PublishAll. It is keyed by path, so a
        /// path staged twice in one frame keeps only the later value.
        /// </summary>
        private readonly Dictionary<string, string> _frame = new Dictionary<string, string>();

        private float _publishInterval;
        /// <summary>
        /// Unscaled time before which Update skips publishing; it starts at zero, so the first
        /// Update publishes.
        /// </summary>
        private float _nextPublish;
        /// <summary>
        /// Incremented only when an envelope is actually sent, so the number advances only on
        /// frames where at least one path changed.
        /// </summary>
        private int _sequenceNumber;
        /// <summary>
        /// Resolved once in Start; while it is null, every PublishAll returns without staging or
        /// sending anything.
        /// </summary>
        private WebGLPageTransport _transport;

        // Version-gate state, set through SetVersionGate and published as "auth.versionGate".
        private static bool _versionGateRequired;
        /// <summary>
        /// These gate fields are static, so SetVersionGate can record the gate without an instance.
        /// StageAuth reads the newest version only while the gate is required; it defaults to 0.
        /// </summary>
        private static int _versionGateNewest;
        /// <summary>
        /// May be null, in which case StageAuth sends an empty string. OnOpenDownloadUrl falls back
        /// to it when a command gives no url.
        /// </summary>
        private static string _versionGateUrl;

        /// <summary>
        /// Drops the last-published state snapshot so the next PublishAll re-pushes EVERY field as a
        /// change (FlushFrame only sends fields whose value differs from _lastByPath). Call after React
        /// mounts a fresh overlay (or on a reconnect) so the new React tree is actually populated -
        /// otherwise values unchanged since boot would never be re-sent and React would stay blank.
        /// </summary>
        public void InvalidatePublishedState() => _lastByPath.Clear();

        private void Awake()
        {
            s = this;
            // 1 divided by 20 gives 0.05 seconds between publishes.
            _publishInterval = 1f / PublishHz;
        }

        private void Start()
        {
            // Resolve the transport AFTER Awake so WebGLPageTransport.s has been assigned
            // by WebGLPageBridge.Awake (execution order isn't guaranteed across components).
            _transport = WebGLPageTransport.s;
            // Publishes once right away, so the overlay gets a full first frame without waiting
            // for Update's timer.
            PublishAll();
        }

        private void Update()
        {
            // Uses unscaled time, so the publish rate stays the same whatever Time.timeScale is
            // set to.
            if (Time.unscaledTime < _nextPublish) return;
            // The next slot is counted from now, not from the previous slot. A long frame
            // therefore delays the following publish instead of causing a burst of catch-up
            // publishes.
            _nextPublish = Time.unscaledTime + _publishInterval;
            PublishAll();
        }

        private void PublishAll()
        {
            if (_transport == null) return;
            // Cleared first so only values staged in this call are compared. A path not staged
            // this time is neither sent nor removed from _lastByPath.
            _frame.Clear();

            // Each stage writes only its own paths and none reads another's output, so reordering
            // these calls does not change which values are sent.
            StagePhase();
            StagePlayer();
            StageAuth();
            StageRooms();
            StageCreateRoom();
            StageChat();
            StageLeaders();
            StageNews();

            // Sends nothing when every staged value matches the previous publish.
            FlushFrame();
        }

        /// <summary>
        /// serializedValue must already be valid JSON (a quoted string from EscapeJson, a number,
        /// true or false, an array or an object), because FlushFrame inserts it unquoted.
        /// </summary>
        private void Stage(string path, string serializedValue) => _frame[path] = serializedValue;

        private void StagePhase()
        {
            // Infer login vs lobby from phpLogin.logged. Both the generic "phase" path
            // and the "lobby.phase" path carry the same value.
            var phase = phpLogin.logged ? PhaseLobby : PhaseLogin;
            // Passed through EscapeJson because the value is a JSON string, unlike the bare
            // numbers and booleans staged elsewhere.
            Stage("phase", EscapeJson(phase));
            Stage("lobby.phase", EscapeJson(phase));
        }

        private void StagePlayer()
        {
            // A null nickname is sent as an empty string rather than as JSON null.
            Stage("player.nickname", EscapeJson(phpLogin.formNickname ?? ""));
            Stage("player.level", phpLogin.curLevel.ToString());
            Stage("player.motorBucks", phpLogin.curMotorBucks.ToString());
            // XP values are floored to whole numbers, so 123.9 is sent as 123.
            Stage("player.xp", Mathf.FloorToInt(phpLogin.xp).ToString());
            Stage("player.xpNeeded", Mathf.FloorToInt(phpLogin.xpNeeded).ToString());
            Stage("player.logged", phpLogin.logged ? "true" : "false");
            Stage("player.rank", phpLogin.curRank.ToString());
            // Reads the CountryCode PlayerPrefs key that OnChooseFlag writes, and sends an empty
            // string if it was never set.
            Stage("player.flag", EscapeJson(PlayerPrefs.GetString("CountryCode", "")));
            Stage("player.versionLabel", EscapeJson(Game.displayVersion ?? ""));
        }

        private void StageAuth()
        {
            // Login-screen state for the ReactUI login card. "auth.mode" mirrors phpLogin.s.guiMode.
            Stage("auth.logged", phpLogin.logged ? "true" : "false");
            // Falls back to the login phase name when the login component has no instance.
            var mode = phpLogin.s != null ? phpLogin.s.guiMode : PhaseLogin;
            Stage("auth.guiMode", EscapeJson(mode));
            Stage("auth.mode", EscapeJson(mode));
            Stage("auth.formText", EscapeJson(phpLogin.s != null ? (phpLogin.s.formText ?? "") : ""));
            Stage("auth.lockForms", phpLogin.lockForms ? "true" : "false");
            Stage("auth.isGuest", phpLogin.isGuest ? "true" : "false");

            // Version-gate modal state, pushed as one JSON object so the newest version
            // and the download URL travel together.
            var gateJson = _versionGateRequired
                ? $"{{\"required\":true,\"newestVersion\":{_versionGateNewest}," +
                  $"\"downloadUrl\":{EscapeJson(_versionGateUrl ?? "")}}}"
                : "{\"required\":false}";
            // Example: after SetVersionGate(true, 42, null) this stages
            // {"required":true,"newestVersion":42,"downloadUrl":""}. When the gate is not
            // required, the version and URL are left out entirely.
            Stage("auth.versionGate", gateJson);
        }

        private void StageRooms()
        {
            // Reads the Photon room list on every publish.
            var rooms = PhotonNetwork.GetRoomList();
            var roomJsons = new List<string>(rooms.Length);
            var totalPlayers = 0;

            for (int i = 0; i < rooms.Length; i++)
            {
                // Counted before any filter, so lobby.totalPlayers includes players in rooms that
                // get no card.
                totalPlayers += rooms[i].PlayerCount;

                // Only rooms on a known map get a React card.
                string levelName = rooms[i].CustomProperties["levelName"] as string ?? "";
                // A room with no levelName property gets an empty name and is dropped unless
                // GameData knows a map by that name.
                if (!GameData.s.hasMap(levelName)) continue;

                // countdownToRace is unboxed as a double and then truncated, so it must be stored
                // as a double. A value of 10.7 becomes 10 and hides the room, while 11.0 keeps it
                // listed.
                bool countdownBlocks =
                    rooms[i].CustomProperties["countdownToRace"] != null &&
                    (int)(double)rooms[i].CustomProperties["countdownToRace"] < 11;
                if (countdownBlocks) continue;

                // When the room carries a usable displayId, that becomes the card label; otherwise
                // the Photon room name is shown. The id field below is always the room name, which
                // is what join-room sends back.
                int? displayId = Martian.Net.RoomIdGenerator.CoerceDisplayId(
                    rooms[i].CustomProperties["displayId"]);
                string label = displayId.HasValue ? displayId.Value.ToString() : rooms[i].Name;

                // These unboxing casts require the properties to be stored as int. An unset
                // minLevel means no minimum (0), and an unset maxLevel means no maximum (-1).
                int minLevel = rooms[i].CustomProperties["minLevel"] != null
                    ? (int)rooms[i].CustomProperties["minLevel"]
                    : 0;
                int maxLevel = rooms[i].CustomProperties["maxLevel"] != null
                    ? (int)rooms[i].CustomProperties["maxLevel"]
                    : -1;

                // A missing netVersion counts as 0 and is then compared like any other value.
                int netVersion = rooms[i].CustomProperties["netVersion"] != null
                    ? (int)rooms[i].CustomProperties["netVersion"]
                    : 0;

                // A positive minimum level marks a tournament room, which changes which network
                // version the map expects. Rooms built for any other version are skipped.
                bool tournamentRoom = minLevel > 0;
                int expectedVersion = GameData.s.getMapInfo(levelName)
                    .GetNetVersion(tournamentRoom);
                if (netVersion != expectedVersion) continue;

                int playerCount = rooms[i].PlayerCount;
                // The capacity shown is two below the room's MaxPlayers. With MaxPlayers 10 the
                // card reports 8 and counts as full from 8 players.
                int maxPlayers = rooms[i].MaxPlayers - 2;
                bool full = playerCount >= maxPlayers;
                // locked only compares against the minimum level; the maximum appears in levelReq
                // but never locks the card.
                bool locked = phpLogin.curLevel < minLevel;

                string playersJson = BuildPlayersJson(rooms[i], playerCount);
                string levelReq = FormatLevelReq(minLevel, maxLevel);

                roomJsons.Add(
                    "{" +
                        $"\"id\":{EscapeJson(rooms[i].Name)}," +
                        $"\"label\":{EscapeJson(label)}," +
                        $"\"map\":{EscapeJson(levelName)}," +
                        $"\"players\":{playerCount}," +
                        $"\"maxPlayers\":{maxPlayers}," +
                        $"\"full\":{(full ? "true" : "false")}," +
                        $"\"locked\":{(locked ? "true" : "false")}," +
                        $"\"minLevel\":{minLevel}," +
                        $"\"maxLevel\":{maxLevel}," +
                        $"\"levelReq\":{EscapeJson(levelReq)}," +
                        $"\"playerList\":{playersJson}" +
                    "}"
                );
            }
            // Counts only the cards that passed every filter, not rooms.Length.
            LastRoomCount = roomJsons.Count;

            Stage("lobby.rooms", "[" + string.Join(",", roomJsons) + "]");
            Stage("lobby.totalPlayers", totalPlayers.ToString());

            // Room browser metadata: selected tab from MainMenu.CurrentTab, single-player flag from Game.
            string selectedTab = MainMenu.s != null ? MainMenu.s.CurrentTab : "Lobby";
            Stage("lobby.tab", EscapeJson(selectedTab));
            Stage("lobby.spMode", (Game.isSinglePlayer) ? "true" : "false");
        }

        /// <summary>
        /// Human level-requirement label from min/max level custom props:
        /// empty when both are unset; otherwise "Lv {min}-{max}", "Lv {min}+" (no max),
        /// or "Lv ≤{max}" (no min).
        /// </summary>
        private static string FormatLevelReq(int minLevel, int maxLevel)
        {
            // Zero or below counts as no minimum, and below zero as no maximum, matching the
            // defaults StageRooms uses for missing properties. Example: (5, -1) gives "Lv 5+", (0,
            // 10) gives "Lv ≤10", and (3, 7) gives "Lv 3-7".
            bool hasMin = minLevel > 0;
            bool hasMax = maxLevel >= 0;
            if (!hasMin && !hasMax) return "";
            if (hasMin && hasMax) return $"Lv {minLevel}-{maxLevel}";
            if (hasMin) return $"Lv {minLevel}+";
            return $"Lv ≤{maxLevel}";
        }

        // Emits the room's "roomNicknames" custom property as a nickname list, capped at the
        // room's live player count.
        private static string BuildPlayersJson(RoomInfo room, int playerCount)
        {
            // An empty room gets an empty list even if a nickname string is still present.
            if (playerCount <= 0) return "[]";

            string roomNicknames = room.CustomProperties["roomNicknames"] as string;
            if (string.IsNullOrEmpty(roomNicknames)) return "[]";

            // Example: "ann,,bob,cy" with playerCount 2 yields ann and bob. The empty entry is
            // skipped and does not use up a slot.
            var parts = roomNicknames.Split(',');
            // Emit only the first playerCount non-empty entries.
            var playerJsons = new List<string>();
            foreach (var n in parts)
            {
                if (n.Length == 0) continue;      // skip empty entries
                // Checked after the empty-entry test, so the cap counts only names actually
                // emitted.
                if (playerJsons.Count >= playerCount) break;
                playerJsons.Add("{\"nickname\":" + EscapeJson(n) + "}");
            }
            return "[" + string.Join(",", playerJsons) + "]";
        }

        private void StageCreateRoom()
        {
            // Without GameData or its settings, no createRoom path is staged this frame, so the
            // overlay keeps whatever it last received.
            if (GameData.s == null || GameData.s.settings == null) return;

            var maps = GameData.s.settings.maps;
            var mapJsons = new List<string>();
            if (maps != null)
            {
                for (var i = 0; i < maps.Length; i++)
                {
                    var map = maps[i];
                    // Null map slots are skipped, but index stays the array position, so later
                    // entries keep their real indices even after a gap.
                    if (map == null) continue;
                    mapJsons.Add(
                        "{" +
                            $"\"name\":{EscapeJson(map.name)}," +
                            $"\"index\":{i}," +
                            $"\"hasTrees\":{(map.hasTreesOption ? "true" : "false")}," +
                            $"\"webGLEnabled\":{(map.webGLEnabled ? "true" : "false")}" +
                        "}"
                    );
                }
            }
            Stage("createRoom.maps", "[" + string.Join(",", mapJsons) + "]");

            int selectedMap = MainMenu.s != null ? MainMenu.s.CreateRoomSelectedMapIndex : 0;
            Stage("createRoom.selectedMap", selectedMap.ToString());

            // Human-readable map name for the select's button label.
            string selectedMapName = maps != null && selectedMap >= 0 && selectedMap < maps.Length && maps[selectedMap] != null
                ? maps[selectedMap].name
                : "";
            // The selected index is range-checked against maps before use, so an out-of-range
            // selection gives an empty name instead of throwing.
            Stage("createRoom.selectedMapName", EscapeJson(selectedMapName));

            // Whether the selected map offers the Trees option; React drives the toggle's visibility from this flag.
            bool hasTreesOption = maps != null && selectedMap >= 0 && selectedMap < maps.Length &&
                maps[selectedMap] != null && maps[selectedMap].hasTreesOption;
            Stage("createRoom.hasTreesOption", hasTreesOption ? "true" : "false");

            Stage("createRoom.minLevel", (MainMenu.s != null ? MainMenu.s.CreateRoomMinLevel : 0).ToString());
            // With no main menu, the defaults 0 and -1 mean no minimum and no maximum, the same
            // convention the room list uses.
            Stage("createRoom.maxLevel", (MainMenu.s != null ? MainMenu.s.CreateRoomMaxLevel : -1).ToString());
            Stage("createRoom.treesEnabled",
                (MainMenu.s != null && MainMenu.s.CreateRoomTreesEnabled) ? "true" : "false");
            Stage("createRoom.roomName", EscapeJson(MainMenu.s != null ? MainMenu.s.CreateRoomName : ""));
            // Reads the GameData choices flag, the same one the set-room-private and create-room
            // commands write.
            Stage("createRoom.private",
                (GameData.s != null && GameData.s.choices.chosePrivateRoom) ? "true" : "false");
        }

        private void StageChat()
        {
            var superChat = SuperChat.s;

            var chatJsons = new List<string>();
            if (superChat != null && superChat.msgBtns != null)
            {
                foreach (var msgBtn in superChat.msgBtns)
                {
                    if (msgBtn == null) continue;
                    // A message counts as the player's own only when its login is non-empty and
                    // equals the login entered in the form, so entries without a login are never
                    // marked mine.
                    var isMine = !string.IsNullOrEmpty(msgBtn.login) && msgBtn.login == phpLogin.formLogin;
                    var isAdmin = Martian.UI.Chat.ChatCore.IsAdmin(msgBtn.login);
                    // id and ban are inserted unquoted, so their string forms must be valid JSON
                    // values.
                    chatJsons.Add(
                        "{" +
                            $"\"id\":{msgBtn.id}," +
                            $"\"nickname\":{EscapeJson(msgBtn.nickname)}," +
                            $"\"login\":{EscapeJson(msgBtn.login)}," +
                            $"\"message\":{EscapeJson(msgBtn.msgText)}," +
                            $"\"ban\":{msgBtn.ban}," +
                            $"\"mine\":{(isMine ? "true" : "false")}," +
                            $"\"isAdmin\":{(isAdmin ? "true" : "false")}" +
                        "}"
                    );
                }
            }
            Stage("lobby.chat", "[" + string.Join(",", chatJsons) + "]");

            // Full online roster.
            var onlineNames = new List<string>();
            if (superChat != null && superChat.lobbyNicknames != null)
            {
                foreach (var n in superChat.lobbyNicknames)
                {
                    // Null and empty nicknames are dropped, and onlineCount counts only the names
                    // kept.
                    if (string.IsNullOrEmpty(n)) continue;
                    onlineNames.Add("{\"nickname\":" + EscapeJson(n) + "}");
                }
            }
            Stage("lobby.online", "[" + string.Join(",", onlineNames) + "]");
            Stage("lobby.onlineCount", onlineNames.Count.ToString());

            Stage("lobby.isMod", (superChat != null && superChat.isMod) ? "true" : "false");
            Stage("lobby.chatBanned", phpLogin.chatBanned ? "true" : "false");
        }

        private void StageLeaders()
        {
            var menu = MainMenu.s;

            // Rebuild the leader rows on each refresh and export them as JSON for the React card.
            float xpCoef = Game.xpCoef;
            // Uses a level divider of 50 when settings are unavailable. The divider and the XP
            // coefficient go to LobbyLeaderRows.Parse together with the menu's raw leaders data.
            float levelDiv = GameData.s != null && GameData.s.settings != null
                ? GameData.s.settings.calcLevelDivider : 50f;

            // A missing menu passes null, and the count below is taken from whatever rows Parse
            // returns.
            var rows = LobbyLeaderRows.Parse(menu != null ? menu.Leaders : null, xpCoef, levelDiv);
            Stage("lobby.leaders", LobbyLeaderRows.ToJsonArray(rows));
            Stage("lobby.leadersCount", rows.Count.ToString());
        }

        private void StageNews()
        {
            // splashUI.newsText is the live Unity Text holding the news. Export its raw string.
            string newsText = "";
            var splash = SplashUI.s;
            if (splash != null && splash.newsText != null)
            {
                // A null text becomes an empty string, so the checks below need no null test.
                newsText = splash.newsText.text ?? "";
            }
            Stage("lobby.news", EscapeJson(newsText));

            // Line-split news array for React.
            var lines = new List<string>();
            // Empty news sends an empty array rather than an array holding one empty line.
            if (newsText.Length > 0)
            {
                // CRLF is replaced before a lone CR, so a Windows line break becomes one break,
                // not two. A trailing newline still yields a final empty entry: "a\r\nb\n" gives
                // a, b and an empty line.
                string[] split = newsText.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
                foreach (var line in split)
                {
                    lines.Add("{\"line\":" + EscapeJson(line) + "}");
                }
            }
            Stage("lobby.newsLines", "[" + string.Join(",", lines) + "]");
        }

        private void FlushFrame()
        {
            List<string> changes = null;
            // A path counts as changed when it was never sent or its serialized text differs. The
            // stored copy is updated here, before Send, so the next frame compares against what
            // this frame is sending.
            foreach (var kv in _frame)
            {
                if (!_lastByPath.TryGetValue(kv.Key, out var last) || last != kv.Value)
                {
                    _lastByPath[kv.Key] = kv.Value;
                    if (changes == null) changes = new List<string>();
                    // The value goes in unquoted because Stage only stores ready-made JSON.
                    changes.Add("{\"path\":" + EscapeJson(kv.Key) + ",\"value\":" + kv.Value + "}");
                }
            }

            // No envelope is sent and no sequence number is used up when nothing changed.
            if (changes == null) return;

            // The envelope shape is {sessionId, sequenceNumber,
            // payload:{changes:[{path,value},...]}}. The sequence number is read before it is
            // incremented, so the first envelope carries 0.
            var payload =
                "{" +
                    $"\"sessionId\":{EscapeJson(SessionId)}," +
                    $"\"sequenceNumber\":{_sequenceNumber++}," +
                    "\"payload\":{\"changes\":[" + string.Join(",", changes) + "]}" +
                "}";

            // Sent under the unity.ui.stateUpdate method name.
            _transport.Send("unity.ui.stateUpdate", payload);
        }

        /// <summary>
        /// Sets the version-gate state published to React; the legacy canvas is never hidden by it.
        /// </summary>
        public static void SetVersionGate(bool required, int newestVersion = 0, string downloadUrl = null)
        {
            // Overwrites all three fields together, so a call with required false also resets the
            // stored version and URL to the parameter defaults unless they are passed.
            _versionGateRequired = required;
            _versionGateNewest = newestVersion;
            _versionGateUrl = downloadUrl;
        }

        /// <summary>
        /// Incoming command envelopes from React.
        /// </summary>
        public void HandleCommand(string json)
        {
            try
            {
                // A null parse result ends handling silently.
                var root = SimpleJson.Parse(json);
                if (root == null) return;

                var method = root.GetString("method");
                // Both the command and the event method names are accepted and routed the same
                // way.
                if (method != "unity.ui.command" && method != "unity.ui.event") return;

                var parameters = root.GetObject("params");
                if (parameters == null) return;

                // The command name comes from "command" or, when that is missing, from "action".
                // payload may be null, and every handler below copes with a null payload.
                var command = parameters.GetString("command") ?? parameters.GetString("action");
                var payload = parameters.GetObject("payload");

                switch (command)
                {
                    case "join-room":
                        OnJoinRoom(payload);
                        break;
                    case "create-room":
                        OnCreateRoom(payload);
                        break;
                    case "set-room-map":
                        OnSetRoomMap(payload);
                        break;
                    case "set-room-min-level":
                        OnSetRoomMinLevel(payload);
                        break;
                    case "set-room-max-level":
                        OnSetRoomMaxLevel(payload);
                        break;
                    case "set-room-trees":
                        OnSetRoomTrees(payload);
                        break;
                    case "set-room-private":
                        OnSetRoomPrivate(payload);
                        break;
                    case "set-room-name":
                        OnSetRoomName(payload);
                        break;
                    case "set-filter":
                        OnSetFilter(payload);
                        break;
                    case "set-tab":
                        OnSetTab(payload);
                        break;
                    case "login":
                        OnLogin(payload);
                        break;
                    case "edit-nickname":
                        OnEditNickname(payload);
                        break;
                    case "choose-flag":
                        OnChooseFlag(payload);
                        break;
                    case "register":
                        OnRegister(payload);
                        break;
                    case "play-as-guest":
                        OnPlayAsGuest();
                        break;
                    case "cancel-new-account":
                        // Cancelling the new-account form returns the panel to plain login mode.
                        OnSetLoginMode("login");
                        break;
                    case "logout":
                        OnLogout();
                        break;
                    case "set-login-mode":
                        // Any mode name other than newAccount and connecting ends in login mode.
                        OnSetLoginMode(payload?.GetString("mode") ?? "login");
                        break;
                    case "open-download-url":
                        OnOpenDownloadUrl(payload);
                        break;
                    case "send-chat-message":
                        OnSendChatMessage(payload);
                        break;
                    case "delete-msg":
                        // The four moderation commands share one handler and differ only in the
                        // action word passed on.
                        OnModAction(payload, "delete");
                        break;
                    case "kick-user":
                        OnModAction(payload, "kick");
                        break;
                    case "ban-user":
                        OnModAction(payload, "ban");
                        break;
                    case "block-user":
                        OnModAction(payload, "block");
                        break;
                    default:
                        // A missing command name arrives here as null and is logged as an empty
                        // name.
                        Debug.LogWarning("[LobbyUIBridge] Unknown command: " + command);
                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception from parsing or from a handler is logged by message only and is
                // not rethrown to the caller.
                Debug.LogError("[LobbyUIBridge] HandleCommand error: " + e.Message);
            }
        }

        private void OnJoinRoom(SimpleJson payload)
        {
            // map is passed straight through to JoinRoomByName; only an empty id stops the join
            // here.
            var id = payload?.GetString("id") ?? "";
            var map = payload?.GetString("map") ?? "";
            if (MainMenu.s == null || id.Length == 0) return;
            // Client-side level gate: look up the room's own min/max level so a stale or crafted
            // id cannot bypass what the room list shows as locked.
            int cpJoinMinLevel = 0;
            int cpJoinMaxLevel = -1;
            // Searches the current room list by Photon name. If the room is not listed, the limits
            // stay at 0 and -1 and are used as they are.
            foreach (var roomInfo in PhotonNetwork.GetRoomList())
            {
                if (roomInfo.Name != id) continue;
                // The properties must be boxed ints for these casts; any other type throws, and
                // HandleCommand's catch logs it.
                if (roomInfo.CustomProperties["minLevel"] != null)
                    cpJoinMinLevel = (int)roomInfo.CustomProperties["minLevel"];
                if (roomInfo.CustomProperties["maxLevel"] != null)
                    cpJoinMaxLevel = (int)roomInfo.CustomProperties["maxLevel"];
                break;
            }
            // A blocked join returns before the sound plays and before any call into MainMenu.
            if (Martian.QA.JoinGate.IsBlockedByLevel(phpLogin.curLevel, cpJoinMinLevel))
            {
                Debug.Log("[LobbyUIBridge] join-room '" + id + "' BLOCKED by level gate (curLevel " +
                    phpLogin.curLevel + " < minLevel " + cpJoinMinLevel + ")");
                return;
            }
            Debug.Log("[LobbyUIBridge] join-room '" + id + "' level gate passed (curLevel " +
                phpLogin.curLevel + ", minLevel " + cpJoinMinLevel + ")");
            // Every React join funnels through here, so the join sound plays once per join.
            UiSfxDirector.s?.OnJoinRoom();
            // Passes the looked-up level limits along with the id and map.
            MainMenu.s.JoinRoomByName(id, map, cpJoinMinLevel, cpJoinMaxLevel);
        }

        private void OnCreateRoom(SimpleJson payload)
        {
            if (MainMenu.s == null) return;

            // Only override when the payload explicitly supplies a value, so partial
            // payloads don't reset the panel's own state.
            int mapIndex = MainMenu.s.CreateRoomSelectedMapIndex;
            // GetFloat yields a nullable float, so a missing key leaves the current selection
            // untouched. A value like 2.9 truncates to index 2.
            if (payload != null && payload.GetFloat("mapIndex") is float mi)
            {
                mapIndex = (int)mi;
                MainMenu.s.SetCreateRoomMap(mapIndex);
                mapIndex = MainMenu.s.CreateRoomSelectedMapIndex; // clamped
            }
            if (payload != null && payload.GetFloat("minLevel") is float ml) MainMenu.s.SetRoomMinLevel((int)ml);
            if (payload != null && payload.GetFloat("maxLevel") is float mx) MainMenu.s.SetRoomMaxLevel((int)mx);
            if (payload != null && payload.GetBool("treesEnabled") is bool te) MainMenu.s.SetCreateRoomTreesEnabled(te);
            if (payload != null && payload.GetString("roomName") is string rn) MainMenu.s.SetCreateRoomName(rn);
            // Unlike the fields above, private is always written: a payload without it makes the
            // room public.
            if (GameData.s != null) GameData.s.choices.chosePrivateRoom = payload?.GetBool("private") ?? false;

            UiSfxDirector.s?.OnCreateRoom();
            // createRoom receives the index read back from the menu after the payload was applied,
            // or the menu's existing selection when no mapIndex was sent.
            MainMenu.s.createRoom(mapIndex);
        }

        private void OnSetRoomMap(SimpleJson payload)
        {
            // Returns before the sound on a null payload or when GetFloat gives no mapIndex value.
            if (MainMenu.s == null || payload?.GetFloat("mapIndex") is not float mapIndex) return;
            // Map switching plays the tab-change cue on every step.
            UiSfxDirector.s?.OnTabChange();
            MainMenu.s.SetCreateRoomMap((int)mapIndex);
        }

        private void OnSetRoomMinLevel(SimpleJson payload)
        {
            if (MainMenu.s == null || payload?.GetFloat("value") is not float value) return;
            // The int cast truncates toward zero; no range check happens here.
            MainMenu.s.SetRoomMinLevel((int)value);
        }

        private void OnSetRoomMaxLevel(SimpleJson payload)
        {
            if (MainMenu.s == null || payload?.GetFloat("value") is not float value) return;
            MainMenu.s.SetRoomMaxLevel((int)value);
        }

        private void OnSetRoomTrees(SimpleJson payload)
        {
            // Only a present boolean enabled value changes the setting; otherwise nothing happens.
            if (MainMenu.s == null || payload?.GetBool("enabled") is not bool enabled) return;
            MainMenu.s.SetCreateRoomTreesEnabled(enabled);
        }

        private void OnSetRoomPrivate(SimpleJson payload)
        {
            // Unlike create-room, this leaves the flag alone when enabled is absent.
            if (GameData.s == null || payload?.GetBool("enabled") is not bool enabled) return;
            GameData.s.choices.chosePrivateRoom = enabled;
        }

        private void OnSetRoomName(SimpleJson payload)
        {
            if (MainMenu.s == null) return;
            // A missing value clears the room name to an empty string.
            MainMenu.s.SetCreateRoomName(payload?.GetString("value") ?? "");
        }

        private void OnSetFilter(SimpleJson payload)
        {
            if (MainMenu.s == null || payload == null) return;
            // A missing tab name falls back to Lobby; set-filter and set-tab follow the same path.
            var tab = payload.GetString("tab") ?? "Lobby";
            UiSfxDirector.s?.OnTabChange();
            MainMenu.s.setTab(tab);
        }

        private void OnSetTab(SimpleJson payload)
        {
            if (MainMenu.s == null || payload == null) return;
            var tab = payload.GetString("tab") ?? "Lobby";
            UiSfxDirector.s?.OnTabChange();
            MainMenu.s.setTab(tab);
        }

        private void OnLogin(SimpleJson payload)
        {
            if (phpLogin.s == null || payload == null) return;
            string u = payload.GetString("username") ?? "";
            string p = payload.GetString("password") ?? "";
            string nick = payload.GetString("nickname") ?? "";
            // Empty fields keep the values phpLogin already holds, so the overlay can omit fields
            // it did not change.
            if (u.Length > 0) phpLogin.formLogin = u;
            if (p.Length > 0) phpLogin.formPassword = p;
            if (nick.Length > 0) phpLogin.formNickname = nick;

            UiSfxDirector.s?.OnLogin();
            // startLogin runs after the form fields are assigned, so it sees the submitted
            // credentials.
            phpLogin.s.startLogin();
        }

        private void OnEditNickname(SimpleJson payload)
        {
            // Route through SplashUI.ApplyNicknameValue, the single place nickname edits are
            // applied, rather than writing SplashUI's nickname fields directly.
            string v = payload?.GetString("value") ?? "";
            // An empty value is ignored, so a cleared nickname box never reaches
            // ApplyNicknameValue.
            if (v.Length == 0) return;
            if (SplashUI.s != null) SplashUI.s.ApplyNicknameValue(v);
        }

        private void OnChooseFlag(SimpleJson payload)
        {
            string code = payload?.GetString("code") ?? "";
            // Only two-character codes are accepted; anything else returns before PlayerPrefs is
            // touched.
            if (code.Length != 2) return;
            PlayerPrefs.SetString("CountryCode", code);
            // The coroutine is started by name on the login component. PlayerPrefs is written
            // first, so the code is stored even when that component is missing.
            if (phpLogin.s != null) phpLogin.s.StartCoroutine("savePlayerCountryCode");
        }

        /// <summary>Stashes the submitted credentials, switches the login panel to the
        /// new-account mode and starts the login flow.</summary>
        private void OnRegister(SimpleJson payload)
        {
            if (phpLogin.s == null || payload == null) return;
            string u = payload.GetString("username") ?? "";
            string p = payload.GetString("password") ?? "";
            string nick = payload.GetString("nickname") ?? "";
            if (u.Length > 0) phpLogin.formLogin = u;
            if (p.Length > 0) phpLogin.formPassword = p;
            if (nick.Length > 0) phpLogin.formNickname = nick;
            // The mode switch happens before startLogin. With a login panel present, it plays the
            // tab-change cue ahead of the login cue below.
            OnSetLoginMode("newAccount");
            UiSfxDirector.s?.OnLogin();
            phpLogin.s.startLogin();
        }

        private void OnPlayAsGuest()
        {
            UiSfxDirector.s?.OnLogin();
            // The login cue plays even when there is no login component to start guest play.
            if (phpLogin.s != null) phpLogin.s.playAsGuest();
        }

        private void OnLogout()
        {
            // Calls the static logout directly, with no instance check and no sound.
            phpLogin.logout();
        }

        private void OnSetLoginMode(string mode)
        {
            // With no panel, both the mode change and its sound are skipped.
            if (LoginPanel.s == null) return;
            UiSfxDirector.s?.OnTabChange();
            switch (mode)
            {
                case "newAccount":
                    LoginPanel.s.SetMode(LoginPanel.LoginPanelMode.NewAccount);
                    break;
                case "connecting":
                    LoginPanel.s.SetMode(LoginPanel.LoginPanelMode.Connecting);
                    break;
                default:
                    LoginPanel.s.SetMode(LoginPanel.LoginPanelMode.Login);
                    break;
            }
        }

        // Opens the download URL supplied by React, falling back to the version gate's URL.
        private void OnOpenDownloadUrl(SimpleJson payload)
        {
            // An explicit url wins; otherwise the version gate's URL is used, and with neither,
            // nothing is opened.
            string url = payload?.GetString("url") ?? _versionGateUrl ?? "";
            if (url.Length == 0) return;
            Application.OpenURL(url);
        }

        private void OnSendChatMessage(SimpleJson payload)
        {
            string text = payload?.GetString("text") ?? "";
            SuperChat sc = SuperChat.s;
            // Empty text and a missing chat component are both ignored.
            if (sc == null || text.Length == 0) return;
            sc.SendChatText(text);
        }

        /// <summary>Shared chat moderation: delete goes by the entry's unique id; other
        /// actions prefer the account login and fall back to the id.</summary>
        private void OnModAction(SimpleJson payload, string command)
        {
            SuperChat sc = SuperChat.s;
            if (sc == null) return;
            string id = payload?.GetString("id") ?? "";
            string login = payload?.GetString("login") ?? "";

            // Example: delete with id "17" goes by id; delete with no id but a login falls through
            // to ModActionByLogin. Kick with only an id goes by id, and with neither value nothing
            // happens.
            if (command == "delete" && id.Length > 0)
            {
                // Delete is by the chat entry's unique id, not by nickname.
                sc.ModActionById(id, command);
                return;
            }

            if (login.Length > 0)
            {
                sc.ModActionByLogin(login, command);
                return;
            }

            if (id.Length > 0) sc.ModActionById(id, command);
        }

        private static string EscapeJson(string s)
        {
            if (s == null) return "null";
            // The other control characters become \u escapes, which JSON requires.
            return "\"" + System.Text.RegularExpressions.Regex.Replace(s
                .Replace("\\", "\\\\")
                .Replace("\"", "\\\"")
                .Replace("\n", "\\n")
                .Replace("\r", "\\r"), "[\\x00-\\x1f]", m => "\\u" + ((int)m.Value[0]).ToString("x4")) + "\"";
        }

        // Number of room cards exported in the last publish.
        public int LastRoomCount { get; private set; }
    }
}
