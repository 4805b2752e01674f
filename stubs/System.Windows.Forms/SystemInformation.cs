// Stand-in for System.Windows.Forms (see README "Stand-ins"): DoubleClickHandler reads the system's double-click time.
namespace System.Windows.Forms
{
    public static class SystemInformation
    {
        /// <summary> The longest time between the two clicks of a double click, in milliseconds (the Windows default). </summary>
        public static int DoubleClickTime => 500;
    }
}
