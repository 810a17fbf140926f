/*
 * Keeps the plugin instances that LoadPlugins creates in one static list and calls each one's Load
 * or Unload in the order found. UnloadAll empties the list, so another LoadAll does nothing until
 * plugins are found again.
 */
namespace Bmark.AppDomain
{
    using Bmark.PluginSDK;
    using System.Collections.Generic;

    // The plugins that BmarkApplication.LoadPlugins found.
    public static class BmarkPlugins
    {
        private static readonly List<IBmarkPlugin> mPlugins = new List<IBmarkPlugin>();

        public static void LoadAll(IBmarkApplication pApplication)
        {
            foreach (IBmarkPlugin plugin in mPlugins)
            {
                plugin.Load(pApplication);
            }
        }

        public static void UnloadAll()
        {
            foreach (IBmarkPlugin plugin in mPlugins)
            {
                plugin.Unload();
            }
            mPlugins.Clear();
        }

        internal static void Add(IBmarkPlugin pPlugin)
        {
            mPlugins.Add(pPlugin);
        }
    }
}
