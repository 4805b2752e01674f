namespace WorldBuilder.Core.Vrml
{
    /// <summary>Fills the placeholders of a VRML (XML) world description.</summary>
    public static class VrmlGenerator
    {
        public static string InsertData(string content, string placeholder, string value)
        {
            return content.Replace(placeholder, value);
        }
    }
}
