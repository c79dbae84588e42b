/*
 * Contract for platform code that reports the app's version and build as strings.
 */
namespace myOrder.DependencyServices
{
    public interface IAppVersionAndBuild
    {
        string GetVersionNumber();
        string GetBuildNumber();
    }
}
