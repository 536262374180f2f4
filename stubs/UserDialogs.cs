// Stand-in for Acr.UserDialogs: a headless toast that writes its text to the console.
using System;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Toast(ToastConfig config);
    }

    public class ToastConfig
    {
        public ToastConfig(string message) { Message = message; }
        public string Message { get; }
        public System.Drawing.Color? BackgroundColor { get; set; }
        public System.Drawing.Color? MessageTextColor { get; set; }
        public TimeSpan Duration { get; set; }
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();

        public IDisposable Toast(ToastConfig config)
        {
            Console.WriteLine($"toast:{config.Message}");
            return new ShownToast();
        }

        class ShownToast : IDisposable
        {
            /// <summary>
            /// Disposing does nothing here; the handle the real library returns hides the toast
            /// early.
            /// </summary>
            public void Dispose() { }
        }
    }
}
