/*
 * Named string constants used as lookup keys; each value only needs to stay unique.
 */
namespace TordaVex.Helpers
{
    public static class Keys
    {
        public const string CTRL_V_LAST_MOUSE_POS = "CTRL+V_LAST_MOUSE_POS";
        public const string CTRL_V_PASTE_STREAK_LAST_POS = "CTRL_V_PASTE_STREAK_LAST_POS";
    }
}
