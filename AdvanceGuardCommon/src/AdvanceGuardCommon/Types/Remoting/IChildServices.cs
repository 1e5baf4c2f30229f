using System.Windows;

namespace AdvanceGuardCommon.Types.Remoting
{
    /// <summary>
    /// Interface that provides services for the ChildWindow (listens to and controls the child).
    /// </summary>
    public interface IChildServices
    {
        /// <summary>
        /// True if the webview is loaded.
        /// </summary>
        bool IsLoaded { get; }

        /// <summary>
        /// Last url that was tried. The child probably has this already.
        /// </summary>
        string LastUrl { get; }

        FrameworkElement UIElement { get; }

        void LoadWebPage(string url, string user);

        void LoadInvalidUrl();

        void LoadLoadingUrl();
    }

    /// <summary>
    /// All remoteable services needs to implement this.
    /// </summary>
    public interface IParentServices
    {
        /// <summary>
        /// Settable so the child's services can be attached after the parent is created.
        /// </summary>
        IChildServices ChildServices { get; set; }
    }
}
