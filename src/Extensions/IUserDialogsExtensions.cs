/*
 * Adds toast helpers to the dialog service; each prefixes the message with one space, sets a fixed
 * colour scheme and the caller's duration, and returns the handle Toast gives back.
 */
using Acr.UserDialogs;
using System;

namespace SELTEVIA.RemoteManager.Core.Extensions
{
    public static class IUserDialogsExtensions
    {
        public static IDisposable ErrorToast(this IUserDialogs dialogs, string title, string message, TimeSpan duration)
        {
            // The background is opaque red-orange (255, 42, 0), and the text colour is left at its
            // default.
            return dialogs.Toast(new Acr.UserDialogs.ToastConfig($" {message}")
            {
                BackgroundColor = System.Drawing.Color.FromArgb(0xFF, 0x2A, 0x00),
                Duration = duration
            });
        }
        public static IDisposable InfoToast(this IUserDialogs dialogs, string message, TimeSpan duration)
        {
            // Shows dark blue text on a white background.
            return dialogs.Toast(new Acr.UserDialogs.ToastConfig($" {message}")
            {
                BackgroundColor = System.Drawing.Color.White,
                MessageTextColor = System.Drawing.Color.FromArgb(0x1F, 0x4A, 0x72),
                Duration = duration
            });
        }
    }
}
