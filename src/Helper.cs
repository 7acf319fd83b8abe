using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;

namespace launcher
{
    /// <summary>
    /// Talks to the hub page inside the web view.
    /// </summary>
    public class Helper
    {
        private readonly WebView2 webView;

        public Helper(WebView2 webView)
        {
            this.webView = webView;
        }

        /// <summary>
        /// Patches the page's Pinia store with that id: the page listens on chrome.webview's
        /// "message" event and applies the patch.
        /// </summary>
        public void UpdatePinia(string store, JObject state)
        {
            var message = new JObject { ["store"] = store, ["state"] = state };
            webView.CoreWebView2.PostWebMessageAsJson(message.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
