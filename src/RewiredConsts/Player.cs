/*
 * Rewired player IDs: System is 9999999 and Player0, the only other, is 0.
 */
namespace RewiredConsts {
    public static class Player
    {
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName = "System")]
        public const int System = 9999999;
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName = "Player0")]
        public const int Player0 = 0;
    }
}
