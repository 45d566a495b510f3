namespace Martian.QA
{
    /// <summary>The client-side level gate of a room join.</summary>
    public static class JoinGate
    {
        /// <summary>A room with a positive minimum level refuses a player below it.</summary>
        public static bool IsBlockedByLevel(int curLevel, int minLevel) => minLevel > 0 && curLevel < minLevel;
    }
}
