namespace WorldBuilder
{
    /// <summary>Imported by PlacingManager (using static). Being a type in the WorldBuilder namespace it is what Math means in
    /// the WorldBuilder.* files, so it hands the calls they make on to System.Math.</summary>
    public static class Math
    {
        public static int Min(int a, int b) => System.Math.Min(a, b);
        public static float Min(float a, float b) => System.Math.Min(a, b);
        public static double Min(double a, double b) => System.Math.Min(a, b);
        public static int Max(int a, int b) => System.Math.Max(a, b);
        public static float Max(float a, float b) => System.Math.Max(a, b);
        public static double Max(double a, double b) => System.Math.Max(a, b);
        public static int Abs(int value) => System.Math.Abs(value);
        public static float Abs(float value) => System.Math.Abs(value);
        public static double Abs(double value) => System.Math.Abs(value);
        public static int Clamp(int value, int min, int max) => System.Math.Clamp(value, min, max);
        public static float Clamp(float value, float min, float max) => System.Math.Clamp(value, min, max);
        public static double Clamp(double value, double min, double max) => System.Math.Clamp(value, min, max);
    }
}
