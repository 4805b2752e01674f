/*
 * Three release kinds, Release, Beta and Test; Release is the default zero value.
 */
namespace WorldBuilder.VersionManagment
{
    public enum ReleaseType
    {
        Release,
        Beta,
        Test
    }
}
