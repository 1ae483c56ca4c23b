// Stand-in for the Acr.UserDialogs package: toasts and alerts. Showing one writes one line saying
// what was asked; the last toast is kept (LastToast) so a run or a test can tap its action
// (TapToastAction).
using System;
using System.Drawing;

namespace Acr.UserDialogs
{
    /// <summary>
    /// The dialogs the app shows.
    /// </summary>
    public interface IUserDialogs
    {
        /// <summary>
        /// The toast shown last, or null.
        /// </summary>
        ToastConfig LastToast { get; }

        void Toast(ToastConfig config);

        void Alert(string message, string title = null, string okText = null);

        /// <summary>
        /// Taps the last toast's action button, running its Action.
        /// </summary>
        void TapToastAction();
    }

    /// <summary>
    /// Entry point of the package.
    /// </summary>
    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new ConsoleDialogs();

        sealed class ConsoleDialogs : IUserDialogs
        {
            public ToastConfig LastToast { get; private set; }

            public void Toast(ToastConfig config)
            {
                LastToast = config;
                Console.Out.WriteLine($"[Toast] {OneLine(config.Message)}");
            }

            public void Alert(string message, string title = null, string okText = null)
            {
                var text = string.IsNullOrEmpty(title) ? message : title + ": " + message;
                Console.Out.WriteLine($"[Alert] {OneLine(text)}");
            }

            public void TapToastAction()
            {
                LastToast?.Action?.Action?.Invoke();
            }

            /// <summary>
            /// Line breaks are written as \n so that each dialog stays on one line.
            /// </summary>
            static string OneLine(string text)
            {
                return (text ?? string.Empty).Replace("\r", string.Empty).Replace("\n", "\\n");
            }
        }
    }

    /// <summary>
    /// Where a toast appears.
    /// </summary>
    public enum ToastPosition
    {
        Bottom,
        Top
    }

    /// <summary>
    /// The button of a toast.
    /// </summary>
    public class ToastAction
    {
        public string Text { get; set; }

        public Color TextColor { get; set; }

        public Action Action { get; set; }
    }

    /// <summary>
    /// A short message shown over the page.
    /// </summary>
    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public Color BackgroundColor { get; set; }

        public Color MessageTextColor { get; set; }

        public TimeSpan Duration { get; set; }

        public ToastPosition Position { get; set; }

        public ToastAction Action { get; set; }
    }
}
