// Stand-in for MPModel.Interfaces.Plugins.IProjectSettings and CProjectSettings of the host's
// MPModel library: the settings of a host project handed to a plug-in that loads it. The viewer
// reads none of them.
namespace MPModel.Interfaces.Plugins
{
    public interface IProjectSettings
    {
    }

    public class CProjectSettings : IProjectSettings
    {
    }
}
