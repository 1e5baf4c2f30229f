// Stand-in for the parts of VideoXpert OpsCenter that a plug-in builds on: the plug-in host
// interfaces (PluginBase, which the plug-in overrides, and IHost, which OpsCenter hands it) and
// the theme helper. OpsCenter itself, the program that loads the plug-in, is not rebuilt.
using System;
using System.Windows;

namespace Pelco.Phoenix.PluginHostInterfaces
{
    /// <summary>
    /// What OpsCenter reads of a plug-in, and calls on it.
    /// </summary>
    public abstract class PluginBase
    {
        public abstract string Version { get; }

        public abstract bool IsOverlay { get; }

        public abstract string PluginID { get; }

        public abstract string Name { get; }

        public abstract string Description { get; }

        public abstract string GetPluginKey();

        public abstract FrameworkElement CreateControl();

        public abstract void Shutdown();
    }

    /// <summary>
    /// OpsCenter, as the plug-in sees it.
    /// </summary>
    public interface IHost
    {
        /// <summary>
        /// Address of the VX system that OpsCenter is logged in to.
        /// </summary>
        string VxHost { get; }

        int VxPort { get; }

        /// <summary>
        /// Auth token of the OpsCenter user's VX session.
        /// </summary>
        string VxAuthToken { get; }

        /// <summary>
        /// Asks OpsCenter to close the plug-in.
        /// </summary>
        void RequestClose();

        /// <summary>
        /// Asks OpsCenter to show the data source's video: live, or recorded from the given time.
        /// </summary>
        void DisplayDataSource(string dataSourceId, DateTime? time);
    }
}

namespace Pelco.Phoenix.Common.Themes
{
    public static class ThemeHelper
    {
        /// <summary>
        /// Merges OpsCenter's global styles into the resources; outside OpsCenter there are none.
        /// </summary>
        public static void ImportGlobalResourceDictionaries(ResourceDictionary resources)
        {
        }
    }
}
