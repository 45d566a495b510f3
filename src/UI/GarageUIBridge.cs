/*
 * Mirrors garage state to an embedded page and routes the page's commands back into game code.
 * Each publish rebuilds a full frame of path-to-JSON pairs from static game state. FlushFrame
 * compares that frame with the last values sent and sends only the changed paths, inside an
 * envelope with a rising sequence number. HandleCommand parses incoming envelopes and dispatches
 * by command name to handlers that validate and round numeric indexes before calling game code.
 * Clearing the sent-value cache forces the next frame to resend every path.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Martian.UI
{
    /// <summary>
    /// Publishes garage page DTO via unity.ui.stateUpdate at ~20Hz and dispatches
    /// commands coming back from the page.
    ///
    /// Command routing:
    ///   select-tank  → Game.s.setChosenCarNum
    ///   garage-nav   → btn_garage_Arrow2.CycleCar
    ///   garage-go    → GarageNavCanvas.OnGo / btn_garage_Go.DoGo
    ///   buy-upgrade  → UpgradesUI.s.BuyUpgrade
    ///   sell-upgrade → UpgradesUI.s.SellUpgrade
    /// Keys: garage.selectedTank, garage.credits, garage.tanks, garage.locked,
    ///       garage.lockMessage, garage.upgrades.
    /// </summary>
    public class GarageUIBridge : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; if several instances exist, the last one to wake wins.
        /// </summary>
        public static GarageUIBridge s;

        [Tooltip("Canvas root to hide when the ReactUI overlay is active (WebGL builds only).")]
        public Canvas legacyCanvas;

        // ~20Hz publish rate
        private const float PublishHz = 20f;
        /// <summary>
        /// Set in Awake to 1/20, that is 0.05 seconds between publishes.
        /// </summary>
        private float _publishInterval;
        /// <summary>
        /// Starts at 0, so the first Update publishes at once; after Start's publish, that one
        /// finds nothing changed and sends nothing.
        /// </summary>
        private float _nextPublish;

        // The session the embedded page advertises.
        private const string SessionId = "tankoff-garage";
        /// <summary>
        /// Post-incremented only when an envelope is actually sent, so frames without changes use
        /// no number.
        /// </summary>
        private int _sequenceNumber;
        /// <summary>
        /// Captured once in Start; if no transport exists then, every publish returns early and
        /// nothing is ever sent.
        /// </summary>
        private WebGLPageTransport _transport;

        private const string PhaseGarage = "garage";
        /// <summary>
        /// Holds the last JSON value sent for each path and is the basis of the delta comparison.
        /// </summary>
        private readonly Dictionary<string, string> _lastByPath = new Dictionary<string, string>();
        /// <summary>
        /// A scratch frame that is cleared and refilled on every publish.
        /// </summary>
        private readonly Dictionary<string, string> _frame = new Dictionary<string, string>();

        /// <summary>
        /// Force the next publish to re-send every field.
        /// </summary>
        public void InvalidatePublishedState() => _lastByPath.Clear();

        private void Awake()
        {
            s = this;
            _publishInterval = 1f / PublishHz;
        }

        private void Start()
        {
            _transport = WebGLPageTransport.s;

            // Publish initial state immediately
            PublishGarage();
        }

        private void Update()
        {
            // Unscaled time keeps publishing going even when Time.timeScale is 0.
            if (Time.unscaledTime < _nextPublish) return;
            _nextPublish = Time.unscaledTime + _publishInterval;
            PublishGarage();
        }

        private void Stage(string path, string serializedValue)
        {
            _frame[path] = serializedValue;
        }

        private void PublishGarage()
        {
            if (_transport == null) return;
            _frame.Clear();

            // Staged values must already be JSON: strings go through EscapeJson, while numbers and
            // booleans are written bare.
            Stage("phase", EscapeJson(PhaseGarage));
            Stage("garage.phase", EscapeJson(PhaseGarage));

            // Selection info
            int selectedIndex = Game.chosenCarNum;
            int credits = phpLogin.curMotorBucks;
            // When settings are missing, the garage publishes zero tanks and caps upgrade levels
            // at 5.
            var settings = GameData.s != null ? GameData.s.settings : null;
            int tankCount = settings != null && settings.carPrefabs != null ? settings.carPrefabs.Length : 0;
            int maxLevel = settings != null ? settings.maxUpgradeLevelPerStat : 5;

            Stage("garage.selectedTank", selectedIndex.ToString());
            Stage("garage.credits", credits.ToString());

            // Always false here; it is passed straight to the row builder.
            bool isDirty = false;
            var tankRows = Martian.QA.GarageTankRows.Build(
                tankCount,
                settings != null ? settings.reqLevelCars : null,
                settings != null ? settings.reqRankCars : null,
                settings != null ? settings.demoUnlockVehicleLevelLimit : 0,
                Game.curRank,
                Game.curPlayerLevel,
                Game.login,
                selectedIndex,
                isDirty);
            Stage("garage.tanks", Martian.QA.GarageTankRows.ToJsonArray(tankRows));

            // Current tank lock state — driven by btn_garage_Arrow2.curChoiceLocked
            bool isLocked = btn_garage_Arrow2.curChoiceLocked;
            // Stays empty when no row has the selected index, for example when there are zero
            // tanks.
            string lockMsg = "";
            for (int r = 0; r < tankRows.Count; r++) if (tankRows[r].Index == selectedIndex) { lockMsg = tankRows[r].LockMessage; break; }
            // The locked flag comes from btn_garage_Arrow2, not from the matching tank row.
            Stage("garage.locked", isLocked ? "true" : "false");
            Stage("garage.lockMessage", EscapeJson(lockMsg));

            // Upgrades panel
            int totalUpgrades = Game.totalUpgrades;
            var upgrades = new List<string>(totalUpgrades);
            // Upgrade preferences are read with 1-based numbers but published with a 0-based
            // index, so upgrade 1 appears as index 0.
            for (int i = 1; i <= totalUpgrades; i++)
            {
                int curVal = phpLogin.getUpgradePref(selectedIndex, i);
                int cost = Game.costForUpgrade(curVal);
                // The sale value is the cost of the level below the current one: level 3 sells for
                // costForUpgrade(2), and level 0 has nothing to sell, giving 0.
                int sale = curVal > 0 ? Game.costForUpgrade(curVal - 1) : 0;
                bool isMaxed = curVal >= maxLevel;
                // For example, 500 credits against a cost of 400 allows buying unless the level
                // has reached maxLevel.
                bool canBuy = credits >= cost && !isMaxed;
                bool canSell = curVal > 0;
                upgrades.Add("{" +
                    $"\"index\":{i - 1}," +
                    $"\"level\":{curVal}," +
                    $"\"cost\":{cost}," +
                    $"\"sale\":{sale}," +
                    $"\"maxed\":{(isMaxed ? "true" : "false")}," +
                    $"\"canBuy\":{(canBuy ? "true" : "false")}," +
                    $"\"canSell\":{(canSell ? "true" : "false")}" +
                    "}");
            }
            Stage("garage.upgrades", "[" + string.Join(",", upgrades) + "]");

            FlushFrame();
        }

        /// <summary>Sends only keys whose JSON value changed since last publish (delta protocol).</summary>
        private void FlushFrame()
        {
            List<string> changedEntries = null;
            foreach (var kv in _frame)
            {
                string previous;
                // A path is sent when it has never been sent or when its JSON text differs from
                // the last value sent.
                if (!_lastByPath.TryGetValue(kv.Key, out previous) || previous != kv.Value)
                {
                    // The cache is updated as the change is collected, so the next frame compares
                    // against this value.
                    _lastByPath[kv.Key] = kv.Value;
                    if (changedEntries == null) changedEntries = new List<string>();
                    // kv.Value is inserted unquoted because it is already serialized JSON.
                    changedEntries.Add($"{{\"path\":{EscapeJson(kv.Key)},\"value\":{kv.Value}}}");
                }
            }
            // Nothing is sent, and no sequence number is used, when every path is unchanged.
            if (changedEntries == null) return;

            // Produces an envelope such as
            // {"sessionId":"tankoff-garage","sequenceNumber":7,"payload":{"changes":[{"path":"garage.credits","value":500}]}}.
            string envelope = "{" +
                $"\"sessionId\":{EscapeJson(SessionId)}," +
                $"\"sequenceNumber\":{_sequenceNumber++}," +
                $"\"payload\":{{\"changes\":[{string.Join(",", changedEntries)}]}}" +
                "}";
            _transport.Send("unity.ui.stateUpdate", envelope);
        }

        // ---------------------------------------------------------------
        // Command receiver
        // ---------------------------------------------------------------

        public void HandleCommand(string json)
        {
            // Any exception from parsing or from a handler is logged and swallowed, so one bad
            // message does not break the caller.
            try
            {
                var env = SimpleJson.Parse(json);
                if (env == null) return;
                var method = env.GetString("method");
                // Both method names are treated alike; any other method is ignored.
                if (method != "unity.ui.command" && method != "unity.ui.event") return;
                var payload = env.GetObject("params");
                if (payload == null) return;
                // A payload that carries "action" instead of "command" is still dispatched.
                var command = payload.GetString("command") ?? payload.GetString("action");
                // The inner payload may be null, and each handler checks for that before reading
                // it.
                var inner = payload.GetObject("payload");

                switch (command)
                {
                    case "select-tank":    OnSelectTank(inner); break;
                    case "garage-nav":     OnGarageNav(inner); break;
                    case "garage-go":      OnGarageGo(); break;
                    case "buy-upgrade":    OnBuyUpgrade(inner); break;
                    case "sell-upgrade":   OnSellUpgrade(inner); break;
                    default:
                        // A missing command arrives here as null and is only logged.
                        Debug.LogWarning($"[GarageUIBridge] Unknown command: {command}");
                        break;
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[GarageUIBridge] HandleCommand error: {ex.Message}");
            }
        }

        // ---------------------------------------------------------------
        // Command implementations
        // ---------------------------------------------------------------

        private void OnSelectTank(SimpleJson payload)
        {
            if (payload == null) return;
            var idxF = payload.GetFloat("index");
            if (idxF == null) return;
            // Without GameData the index is clamped to 0; otherwise it is rounded, so 2.6 becomes
            // 3, then clamped to the last prefab index.
            int maxIndex = GameData.s != null
                ? GameData.s.settings.carPrefabs.Length - 1
                : 0;
            int idx = Mathf.Clamp(Mathf.RoundToInt(idxF.Value), 0, maxIndex);
            // When no Game instance exists, the static choice is set directly.
            if (Game.s != null)
                Game.s.setChosenCarNum(idx);
            else
                Game.chosenCarNum = idx;
        }

        private void OnGarageNav(SimpleJson payload)
        {
            // The null-conditional covers a missing payload; a dir of 0 counts as forward (+1).
            var dirF = payload?.GetFloat("dir");
            if (dirF == null) return;
            // Static method, passes +1/-1
            btn_garage_Arrow2.CycleCar(dirF.Value >= 0f ? 1 : -1);
        }

        private void OnGarageGo()
        {
            // A locked choice ignores the go command entirely.
            if (btn_garage_Arrow2.curChoiceLocked) return;
            // Prefer GarageNavCanvas when present, otherwise fall back to btn_garage_Go.
            var navCanvas = Object.FindObjectOfType<GarageNavCanvas>();
            if (navCanvas != null) { navCanvas.OnGo(); return; }
            var legacy = Object.FindObjectOfType<btn_garage_Go>();
            if (legacy != null) legacy.DoGo();
        }

        private void OnBuyUpgrade(SimpleJson payload)
        {
            if (UpgradesUI.s == null || payload == null) return;
            var idxF = payload.GetFloat("index");
            if (idxF == null) return;
            // The index is rounded but not range-checked before it reaches UpgradesUI.
            int upIdx = Mathf.RoundToInt(idxF.Value);
            UpgradesUI.s.BuyUpgrade(upIdx);
        }

        private void OnSellUpgrade(SimpleJson payload)
        {
            if (UpgradesUI.s == null || payload == null) return;
            var idxF = payload.GetFloat("index");
            if (idxF == null) return;
            // The same rounding as for buying applies, with no range check here.
            int upIdx = Mathf.RoundToInt(idxF.Value);
            UpgradesUI.s.SellUpgrade(upIdx);
        }

        // ---------------------------------------------------------------
        // JSON escape helper (avoids JsonUtility requirement)
        // ---------------------------------------------------------------

        private static string EscapeJson(string s)
        {
            // Null becomes the bare JSON literal null. Backslashes are escaped first so that the
            // backslashes added for quotes and newlines are not doubled.
            if (s == null) return "null";
            return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"")
                           .Replace("\n", "\\n").Replace("\r", "\\r") + "\"";
        }
    }
}
