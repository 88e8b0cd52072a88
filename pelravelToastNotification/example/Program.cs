/*
 * Shows a toast from the app id, image path and text arguments, prints the result and error code,
 * then hides and releases.
 */
using System;
using pelravel.Toast.Notification;

namespace example
{
    class Program
    {
        // example APPID IMAGEPATH TEXT
        static void Main(string[] args)
        {
            pelravelToastNotification Toast = new pelravelToastNotification();
            Console.WriteLine(Toast.Show(args[0], args[1], args[2]) + " " + Toast.ErrorCode);
            Toast.HideToast(args[0]);
            Toast.Release();
        }
    }
}
