using System.Runtime.InteropServices;

namespace launcher
{
    /// <summary>
    /// The host object page script reaches as chrome.webview.hostObjects.native.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Native
    {
        public void StartDiscordLogin()
        {
            MainWindow.Instance.StartDiscordLogin();
        }

        public void CancelDiscordLogin()
        {
            MainWindow.Instance.CancelDiscordLogin();
        }
    }
}
