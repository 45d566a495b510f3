/*
 * Holds one test of the Lobby bridge's first publish and unknown-command logging, plus plain unit
 * tests of JSON parsing, tank lock rows, leader rows and room display ids. RuleTests does not
 * derive from GameTest, so its tests run with no engine reset or output capture.
 */
using System.Linq;
using Martian.Net;
using Martian.QA;
using Martian.UI;
using UnityEngine;
using Xunit;

public class LobbyBridgeTests : GameTest
{
    [Fact]
    public void PublishesTheFirstStateThenOnlyChangesAndLogsUnknownCommands()
    {
        // The bridge sits on a bare object with no scene, so its first publish shows the
        // logged-out defaults.
        new GameObject("Bridge", typeof(WebGLPageBridge), typeof(LobbyUIBridge));
        Frames(1);
        // The first stateUpdate has sequence number 0 and begins with the phase; three idle frames
        // add no output, and the unknown command publishes nothing.
        Assert.Matches("\\{\"method\":\"unity\\.ui\\.stateUpdate\",\"params\":\\{\"sessionId\":\"[^\"]+\",\"sequenceNumber\":0,\"payload\":\\{\"changes\":\\[\\{\"path\":\"phase\",\"value\":\"login\"\\}", Output);
        Assert.Equal("\"login\"", Published("phase"));
        Assert.Equal("false", Published("player.logged"));
        Assert.Equal("1", Published("player.level"));
        int length = Output.Length;
        Frames(3);
        Assert.Equal(length, Output.Length);
        Page("fly-to-moon");
        Frames(3);
        Assert.Contains("Unknown command: fly-to-moon", Output);
        Assert.DoesNotContain("\"sequenceNumber\":1", Output);
    }
}

public class RuleTests
{
    [Fact]
    public void SimpleJsonGivesNullForMissingKeysOtherTypesAndNonObjects()
    {
        // Parse gives null for a top-level array, cut-off text, a bare word, trailing content and
        // empty input; getters give null when the key is missing or holds another type.
        var json = SimpleJson.Parse("{\"s\":\"a\\\"b\\n\\u0041\",\"n\":2.5,\"b\":true,\"o\":{\"k\":\"v\"},\"a\":[1,{}]}");
        Assert.Equal("a\"b\nA", json.GetString("s"));
        Assert.Equal(2.5f, json.GetFloat("n"));
        Assert.True(json.GetBool("b"));
        Assert.Equal("v", json.GetObject("o").GetString("k"));
        Assert.Null(json.GetString("missing"));
        Assert.Null(json.GetFloat("s"));
        Assert.Null(json.GetBool("n"));
        Assert.Null(json.GetObject("a"));
        foreach (var text in new[] { "[1,2]", "{\"a\":", "hello", "{} x", "" })
            Assert.Null(SimpleJson.Parse(text));
    }

    [Fact]
    public void TankRowsLockByDemoLimitLevelAndRank()
    {
        int[] levels = { 1, 3, 6, 10 }, ranks = { 0, 0, 1, 2 };
        // With the account name set, tank 2 locks by rank and tank 3 by level; with an empty name,
        // tank 2 asks for an account, while tank 1 stays open in both sets.
        var rows = GarageTankRows.Build(4, levels, ranks, 3, 0, 6, "ace", 2, false);
        Assert.False(rows[1].Locked);
        Assert.Equal("Reach rank 1 to unlock this tank", rows[2].LockMessage);
        Assert.Equal("Reach level 10 to unlock this tank", rows[3].LockMessage);
        var guest = GarageTankRows.Build(4, levels, ranks, 3, 5, 20, "", 0, false);
        Assert.False(guest[1].Locked);
        Assert.Equal("Create an account to unlock this tank", guest[2].LockMessage);
        Assert.Contains("{\"index\":2,\"reqLevel\":6,\"reqRank\":1,\"selected\":true,\"dirty\":false,\"locked\":true,", GarageTankRows.ToJsonArray(rows));
    }

    [Fact]
    public void LeaderRowsTakeTheLevelFromXpAndSkipMalformedLines()
    {
        // Only lines with a name, a tab and numeric xp are kept; 520 xp gives level 11 and 49
        // gives 1 with 50 as the last argument, and rank counts kept rows only, so the second kept
        // row is rank 2.
        var rows = LobbyLeaderRows.Parse("Ace\t520\nbroken line\nRook\tlots\n\t7\nBee\t49", 1f, 50f);
        Assert.Equal(new[] { "Ace", "Bee" }, rows.Select(r => r.Nickname));
        Assert.Equal(11, rows[0].Level);
        Assert.Equal(1, rows[1].Level);
        Assert.Equal(2, rows[1].Rank);
    }

    [Fact]
    public void DisplayIdsComeFromWholeNumbersAndNumericText()
    {
        // Whole numbers, including a whole double, and numeric strings become ints; a fraction,
        // non-numeric text or null give null.
        Assert.Equal(42, RoomIdGenerator.CoerceDisplayId(42));
        Assert.Equal(42, RoomIdGenerator.CoerceDisplayId(42.0));
        Assert.Equal(42, RoomIdGenerator.CoerceDisplayId("42"));
        Assert.Null(RoomIdGenerator.CoerceDisplayId(42.5));
        Assert.Null(RoomIdGenerator.CoerceDisplayId("room"));
        Assert.Null(RoomIdGenerator.CoerceDisplayId(null));
    }
}
