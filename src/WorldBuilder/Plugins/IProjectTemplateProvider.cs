using WorldBuilder.Core.Processes;

namespace WorldBuilder.Plugins
{
    /// <summary>A plugin that names folders holding project templates.</summary>
    public interface IProjectTemplateProvider
    {
        GetProjectTemplatePathProcess CreateGetProjectTemplatePathProcess();
    }
}
