namespace Bmark.PluginSDK
{
    // A plugin: a public class in a .dll of the Plugins folder beside Bmark.exe.
    public interface IBmarkPlugin
    {
        void Load(IBmarkApplication pApplication);

        void Unload();
    }
}
