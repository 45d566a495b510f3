using System.Globalization;

namespace Martian.Net
{
    /// <summary>The short number a room is shown by in the lobby (its "displayId" custom property).</summary>
    public static class RoomIdGenerator
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>An int, a whole number of another type, or a numeric string; anything else is null.</summary>
        public static int? CoerceDisplayId(object value)
        {
            switch (value)
            {
                case int i: return i;
                case long l when l >= int.MinValue && l <= int.MaxValue: return (int)l;
                case short s: return s;
                case byte b: return b;
                case double d when d == System.Math.Floor(d) && d >= int.MinValue && d <= int.MaxValue: return (int)d;
                case float f when f == System.Math.Floor(f) && f >= int.MinValue && f <= int.MaxValue: return (int)f;
                case string text when int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed): return parsed;
                default: return null;
            }
        }

        /// <summary>A new four-digit id that no listed room shows.</summary>
        public static int NewDisplayId()
        {
            while (true)
            {
                int id = random.Next(1000, 10000);
                bool taken = false;
                foreach (var room in PhotonNetwork.GetRoomList())
                    if (CoerceDisplayId(room.CustomProperties["displayId"]) == id) taken = true;
                if (!taken) return id;
            }
        }
    }
}
