/*
 * Holds the string names of four transitions, one for each window side, as constants shared by
 * callers.
 */
namespace WorldBuilder.UI
{
    public static class UIWindowTransitions
    {
        public const string TopSideTransition = "top-side-transition";
        public const string BottomSideTransition = "bottom-side-transition";
        public const string LeftSideTransition = "left-side-transition";
        public const string RightSideTransition = "right-side-transition";
    }
}
