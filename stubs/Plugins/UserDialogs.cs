// Stand-in for the Acr.UserDialogs package (not served here): a toast writes its text to standard
// output.
using System;
using System.Drawing;

namespace Acr.UserDialogs
{
    public class ToastConfig
    {
        public string Message { get; set; }
        public TimeSpan Duration { get; set; }
        public Color? BackgroundColor { get; set; }

        public ToastConfig(string message)
        {
            Message = message;
        }

        public ToastConfig SetDuration(int millis)
        {
            Duration = TimeSpan.FromMilliseconds(millis);
            return this;
        }

        public ToastConfig SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
            return this;
        }
    }

    public interface IUserDialogs
    {
        IDisposable Toast(ToastConfig cfg);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogs();

        public IDisposable Toast(ToastConfig cfg)
        {
            // Only writes the message and returns null, ignoring duration and colour; the real
            // library shows a toast and returns a handle that dismisses it.
            Console.WriteLine("[toast] " + cfg.Message);
            return null;
        }
    }
}
