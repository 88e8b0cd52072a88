/*
 * Shows Windows toast notifications that pair one image with text, grouped by application id. The
 * constructor checks the OS version once, and any version other than 10.0 sets ErrorCode to
 * NotSupported, after which the public methods skip their work. Show goes through
 * SetImageAndContentText, which creates or reuses a ToastNotifier per app id in dToastNotifiers,
 * appends a new ToastImageAndText03 toast to that id's list in dToastToastList, fills it, then
 * hands it to ShowToast. HideToast hides and forgets one app id's toasts, and Release does the
 * same for all of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Windows.UI.Notifications;
using Windows.Data.Xml.Dom;
using System.Linq;

namespace pelravel.Toast.Notification
{
    public class pelravelToastNotification
    {
        #region variables
        protected OS OSversion;

        /// <summary>
        /// Holds the result of the last failing step, and Show resets it to Sucessfully on success.
        /// NotSupported from the constructor is never replaced, because every path that writes
        /// another code runs only when it is absent.
        /// </summary>
        public pelravelToastNotificationErrorCode ErrorCode = pelravelToastNotificationErrorCode.Sucessfully;

        /// <summary>
        /// Maps an app id to every toast shown under it, stored as object and cast back to
        /// ToastNotification when hidden. Entries grow on each Show and are dropped by HideToast or
        /// Release.
        /// </summary>
        public Dictionary<string, List<object>> dToastToastList { get; protected set; } = new Dictionary<string, List<object>>();
        /// <summary>
        /// Maps an app id to the single ToastNotifier created on the first Show for that id and
        /// reused afterwards. HideToast removing it means the next Show builds a fresh notifier.
        /// </summary>
        public Dictionary<string, object> dToastNotifiers { get; protected set; } = new Dictionary<string, object>();
        #endregion

        #region check_OS_Environment
        protected readonly bool Is64BitSystem = Environment.Is64BitOperatingSystem;
        protected enum OS
        {
            Unknown = 0,
            Win_10 = 1
        }

        public enum pelravelToastNotificationErrorCode
        {
            NotSupported = 0,
            Sucessfully = 1,
            ApplicationId_Failed = 2,
            ImagePath_Failed = 3,
            ContentText_Failed = 4,
            DuplicateShowHide_Failed = 5,
            InternalReference_Failed = 6
        }
        #endregion

        public pelravelToastNotification()
        {
            // Must run before the check below, since OSversion stays at its default Unknown unless
            // GetOperatingSystem recognises the version.
            GetOperatingSystem();

            if (OSversion == OS.Unknown)
                ErrorCode = pelravelToastNotificationErrorCode.NotSupported;
        }

        public void Release()
        {
            if (ErrorCode != pelravelToastNotificationErrorCode.NotSupported)
            {
                // Each stored toast is hidden through the notifier of its own app id, so the lists
                // are walked by notifier key before both dictionaries are cleared.
                for (int iNotifier = 0; iNotifier < dToastNotifiers.Count; iNotifier++)
                {
                    if (dToastToastList.ContainsKey(dToastNotifiers.ElementAt(iNotifier).Key))
                    {
                        for (int iToast = 0; iToast < dToastToastList[dToastNotifiers.ElementAt(iNotifier).Key].Count; iToast++)
                            ((ToastNotifier)dToastNotifiers.ElementAt(iNotifier).Value).Hide((ToastNotification)dToastToastList[dToastNotifiers.ElementAt(iNotifier).Key][iToast]);
                    }
                }

                dToastNotifiers.Clear();
                dToastToastList.Clear();
            }
        }

        #region show_and_set_toastNotification
        private enum pelravelToastDismissalReason
        {
            UserCanceled,
            ApplicationHidden,
            TimedOut
        }

        /// <summary>
        /// Returns true only when the toast reached ShowToast. On false, ErrorCode tells which
        /// check failed.
        /// </summary>
        public virtual bool Show(string _sAppId, string _sImagePath, string _sContentText)
        {
            if (ErrorCode != pelravelToastNotificationErrorCode.NotSupported)
            {
                if (SetImageAndContentText(_sAppId, _sImagePath, _sContentText))
                {
                    ErrorCode = pelravelToastNotificationErrorCode.Sucessfully;
                    return true;
                }
            }

            return false;
        }

        protected virtual bool SetImageAndContentText(string _sAppId, string _sImagePath, string _sContentText)
        {
            if (_sAppId != null && _sAppId != "")
            {
                if (dToastNotifiers.ContainsKey(_sAppId) == false)
                {
                    dToastNotifiers.Add(_sAppId, ToastNotificationManager.CreateToastNotifier(_sAppId));
                }

                XmlDocument toastTemplate = null;
                ToastNotification toast = null;

                if (dToastToastList.ContainsKey(_sAppId) == false)
                {
                    toastTemplate = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastImageAndText03);
                    toast = new ToastNotification(toastTemplate);

                    dToastToastList.Add(_sAppId, new List<object>() { toast });
                }
                else
                {
                    // A new template and toast are made on every call, whether or not the app id
                    // already has a list.
                    toastTemplate = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastImageAndText03);
                    toast = new ToastNotification(toastTemplate);
                    dToastToastList[_sAppId].Add(toast);
                }

                if (toastTemplate != null)
                {
                    if (_sImagePath != null && _sImagePath != "" && File.Exists(_sImagePath))
                    {
                        toastTemplate.GetElementsByTagName("image")[0].Attributes.GetNamedItem("src").NodeValue = new Uri(_sImagePath).AbsoluteUri;
                        if (_sContentText != null && _sContentText != "")
                        {
                            // Literal two-character sequences \r and \n in the input become real
                            // line breaks, and the text is then split on those characters with
                            // empty pieces dropped. For example, "Title\\nBody" gives ["Title",
                            // "Body"], each filling the next text element, and lines beyond the
                            // template's text elements are ignored.
                            string[] sContent = _sContentText.Replace("\\r", "\r").Replace("\\n", "\n").Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            XmlNodeList texts = toastTemplate.GetElementsByTagName("text");
                            for (int i = 0; i < texts.Count; i++)
                            {
                                if (sContent.Count() > i)
                                    texts[i].AppendChild(toastTemplate.CreateTextNode(sContent[i]));
                            }

                            // Input made only of line breaks, such as "\\n", splits to nothing and
                            // fails with ContentText_Failed.
                            if (sContent.Count() >= 1)
                                return ShowToast(_sAppId, toast);

                            ErrorCode = pelravelToastNotificationErrorCode.ContentText_Failed;
                            return false;
                        }

                        ErrorCode = pelravelToastNotificationErrorCode.ContentText_Failed;
                        return false;
                    }

                    ErrorCode = pelravelToastNotificationErrorCode.ImagePath_Failed;
                    return false;
                }

                ErrorCode = pelravelToastNotificationErrorCode.InternalReference_Failed;
                return false;
            }

            ErrorCode = pelravelToastNotificationErrorCode.ApplicationId_Failed;
            return false;
        }

        protected virtual bool ShowToast(string _sAppId, object _Toast)
        {
            // The casts are needed because both dictionaries store their values as object.
            if (_sAppId != null && _sAppId != "" && dToastNotifiers.ContainsKey(_sAppId) && dToastToastList.ContainsKey(_sAppId))
            {
                ((ToastNotifier)dToastNotifiers[_sAppId]).Show((ToastNotification)_Toast);
                return true;
            }

            ErrorCode = pelravelToastNotificationErrorCode.InternalReference_Failed;
            return false;
        }
        #endregion

        public virtual bool HideToast(string _sAppId)
        {
            // Returns true whether or not anything was hidden, including for unknown ids or an
            // unsupported OS.
            if (ErrorCode != pelravelToastNotificationErrorCode.NotSupported && _sAppId != null && _sAppId != "" && dToastNotifiers.ContainsKey(_sAppId) && dToastToastList.ContainsKey(_sAppId))
            {
                for (int i = 0; i < dToastToastList[_sAppId].Count; i++)
                {
                    // A Hide error for one toast is swallowed, so the remaining toasts are still
                    // hidden and both entries are still removed.
                    try
                    {
                        ((ToastNotifier)dToastNotifiers[_sAppId]).Hide((ToastNotification)dToastToastList[_sAppId][i]);
                    }
                    catch (Exception)
                    { }
                }

                dToastNotifiers.Remove(_sAppId);
                dToastToastList.Remove(_sAppId);
            }

            return true;
        }

        #region event-handling
        private void Toast_Failed(ToastNotification sender, ToastFailedEventArgs args)
        {

        }

        private void Toast_Dismissed(ToastNotification sender, ToastDismissedEventArgs args)
        {

        }

        protected void Toast_Activated(ToastNotification sender, object args)
        {

        }
        #endregion

        #region all_environment_checks
        private void GetOperatingSystem()
        {
            int iOSversion_Major = Environment.OSVersion.Version.Major;
            int iOSversion_Minor = Environment.OSVersion.Version.Minor;

            // Only version 10.0 maps to Win_10. Any other version leaves OSversion at Unknown.
            if (iOSversion_Major == 10 && iOSversion_Minor == 0)
                OSversion = OS.Win_10;
        }
        #endregion
    }
}
