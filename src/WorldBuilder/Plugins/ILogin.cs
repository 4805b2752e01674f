namespace WorldBuilder.Plugins
{
    /// <summary>A plugin that logs the user in; the projects screen shows once every login plugin is logged in.</summary>
    public interface ILogin
    {
        bool IsLoggedIn { get; }

        void Logout();
    }
}
