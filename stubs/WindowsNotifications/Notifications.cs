// Stand-in for the Windows 10 notification platform (Windows.UI.Notifications), a host that can't be
// had off Windows: only the members pelravelToastNotification calls. Showing or hiding a toast
// writes one line to the console with the app id and the toast's XML.
using System;
using Windows.Data.Xml.Dom;

namespace Windows.UI.Notifications
{
    public enum ToastTemplateType
    {
        ToastImageAndText03
    }

    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier(string applicationId)
        {
            return new ToastNotifier(applicationId);
        }

        public static XmlDocument GetTemplateContent(ToastTemplateType type)
        {
            return new XmlDocument("<toast><visual><binding template=\"" + type + "\"><image id=\"1\" src=\"\"/><text id=\"1\"/><text id=\"2\"/></binding></visual></toast>");
        }
    }

    public class ToastNotifier
    {
        private readonly string applicationId;

        internal ToastNotifier(string applicationId)
        {
            this.applicationId = applicationId;
        }

        public void Show(ToastNotification notification)
        {
            Console.WriteLine("Show " + applicationId + ": " + notification.Content.GetXml());
        }

        public void Hide(ToastNotification notification)
        {
            Console.WriteLine("Hide " + applicationId + ": " + notification.Content.GetXml());
        }
    }

    public class ToastNotification
    {
        public ToastNotification(XmlDocument content)
        {
            Content = content;
        }

        public XmlDocument Content { get; }
    }

    public class ToastFailedEventArgs
    {
    }

    public class ToastDismissedEventArgs
    {
    }
}
