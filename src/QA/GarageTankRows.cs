/*
 * Build makes one Row per tank from the requirement arrays and the player's state, and ToJsonArray
 * writes the rows as a JSON array. A guest is limited only by the demo limit. An account is
 * checked for level before rank, and only the first failing check sets the message. A missing or
 * short array counts as a requirement of 0.
 */
using System.Collections.Generic;
using Martian.UI;

namespace Martian.QA
{
    /// <summary>The garage's tank rows as the page shows them, each with its lock and the reason.</summary>
    public static class GarageTankRows
    {
        public class Row
        {
            public int Index;
            public int ReqLevel;
            public int ReqRank;
            public bool Selected;
            public bool Dirty;
            public string LockMessage = "";
            public bool Locked => LockMessage.Length > 0;
        }

        /// <summary>
        /// A guest (no login) drives the tanks whose level requirement is within the demo limit; an account
        /// needs the tank's level and rank.
        /// </summary>
        public static List<Row> Build(int tankCount, int[] reqLevelCars, int[] reqRankCars, int demoLimit,
            int curRank, int curPlayerLevel, string login, int selectedIndex, bool isDirty)
        {
            var rows = new List<Row>(tankCount);
            for (int i = 0; i < tankCount; i++)
            {
                // With the default arrays, a level 8 account gets "Reach level 10" on tank 3. A
                // guest with a demo limit of 3 gets tanks 0 and 1 open and tanks 2 and 3 locked.
                var row = new Row
                {
                    Index = i,
                    ReqLevel = reqLevelCars != null && i < reqLevelCars.Length ? reqLevelCars[i] : 0,
                    ReqRank = reqRankCars != null && i < reqRankCars.Length ? reqRankCars[i] : 0,
                    Selected = i == selectedIndex,
                    Dirty = isDirty && i == selectedIndex,
                };
                if (string.IsNullOrEmpty(login))
                {
                    if (row.ReqLevel > demoLimit) row.LockMessage = "Create an account to unlock this tank";
                }
                else if (curPlayerLevel < row.ReqLevel)
                    row.LockMessage = "Reach level " + row.ReqLevel + " to unlock this tank";
                else if (curRank < row.ReqRank)
                    row.LockMessage = "Reach rank " + row.ReqRank + " to unlock this tank";
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// The keys are written in a fixed order, the flags as JSON true or false, and the message
        /// through SimpleJson.Escape. An empty list gives "[]".
        /// </summary>
        public static string ToJsonArray(List<Row> rows)
        {
            var items = new List<string>(rows.Count);
            foreach (var r in rows)
                items.Add("{" +
                    $"\"index\":{r.Index},\"reqLevel\":{r.ReqLevel},\"reqRank\":{r.ReqRank}," +
                    $"\"selected\":{(r.Selected ? "true" : "false")},\"dirty\":{(r.Dirty ? "true" : "false")}," +
                    $"\"locked\":{(r.Locked ? "true" : "false")},\"lockMessage\":{SimpleJson.Escape(r.LockMessage)}" +
                    "}");
            return "[" + string.Join(",", items) + "]";
        }
    }
}
