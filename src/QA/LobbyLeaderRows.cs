using System.Collections.Generic;
using System.Globalization;
using Martian.UI;

namespace Martian.QA
{
    /// <summary>The leaders card: the server's leaders text, one "nickname TAB xp" line a player, best first.</summary>
    public static class LobbyLeaderRows
    {
        public class Row
        {
            public int Rank;
            public string Nickname;
            public int Xp;
            public int Level;
        }

        /// <summary>The one level formula: a level for every calcLevelDivider xp, scaled by xpCoef, from 1.</summary>
        public static int LevelFromXp(float xp, float xpCoef, float levelDivider) =>
            1 + (int)(xp * xpCoef / (levelDivider > 0 ? levelDivider : 1f));

        /// <summary>A line without a nickname and a whole xp is skipped.</summary>
        public static List<Row> Parse(string leadersText, float xpCoef, float levelDivider)
        {
            var rows = new List<Row>();
            if (string.IsNullOrEmpty(leadersText)) return rows;
            foreach (var line in leadersText.Replace("\r", "").Split('\n'))
            {
                var parts = line.Split('\t');
                if (parts.Length != 2 || parts[0].Length == 0 ||
                    !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int xp)) continue;
                rows.Add(new Row { Rank = rows.Count + 1, Nickname = parts[0], Xp = xp, Level = LevelFromXp(xp, xpCoef, levelDivider) });
            }
            return rows;
        }

        public static string ToJsonArray(List<Row> rows)
        {
            var items = new List<string>(rows.Count);
            foreach (var r in rows)
                items.Add($"{{\"rank\":{r.Rank},\"nickname\":{SimpleJson.Escape(r.Nickname)},\"xp\":{r.Xp},\"level\":{r.Level}}}");
            return "[" + string.Join(",", items) + "]";
        }
    }
}
