/*
 * One installed plug-in as the plug-in screen lists it: the name of its folder and the path of the
 * uninstaller in that folder.
 */
namespace LanreTor.Domain.Model
{
    public class Plugin
    {
        public string PluginName { get; set; }
        public string UninstallFilePath { get; set; }
    }
}
