using System.Windows;
using System.Windows.Media;

namespace launcher
{
    /// <summary>
    /// The window MainWindow derives from, written in code only.
    /// </summary>
    public class WindowBase : Window
    {
        public void SetTitle(string title)
        {
            Title = title;
        }

        public void SetIcon(ImageSource icon)
        {
            Icon = icon;
        }
    }
}
