using System;
using System.IO;
using System.Linq;
using pelravel.Toast.Notification;
using Xunit;
using ErrorCode = pelravel.Toast.Notification.pelravelToastNotification.pelravelToastNotificationErrorCode;

namespace Tests
{
    /// <summary>
    /// The notification stand-in writes a line for each toast shown or hidden; the tests read them.
    /// </summary>
    public class ToastNotificationTests : IDisposable
    {
        private readonly TextWriter console = Console.Out;
        private readonly StringWriter output = new StringWriter();
        // Show needs an image file that exists.
        private readonly string image = Path.GetTempFileName();

        public ToastNotificationTests()
        {
            Console.SetOut(output);
        }

        public void Dispose()
        {
            Console.SetOut(console);
            File.Delete(image);
        }

        /// <summary>
        /// A line counts only if it starts with the action followed by a space, so "Hide App.A:"
        /// matches that id's hide lines and no others.
        /// </summary>
        private string[] Lines(string action) => output.ToString().Split('\n').Where(line => line.StartsWith(action + " ")).ToArray();

        // Stands in for a Windows 10 host; the constructor's check leaves NotSupported here.
        private static pelravelToastNotification OnWindows10()
        {
            pelravelToastNotification toast = new pelravelToastNotification();
            // ErrorCode is writable; setting it to success is all that stands in for the platform
            // check.
            toast.ErrorCode = ErrorCode.Sucessfully;
            return toast;
        }

        [Fact]
        public void Show_FillsAFreshTemplatePerToastAndReusesTheAppIdNotifier()
        {
            pelravelToastNotification toast = OnWindows10();

            // The text holds a literal backslash-n; Show splits on it, puts the first two parts
            // into text 1 and text 2, and leaves "More" out of the XML.
            Assert.True(toast.Show("App.A", image, "Title\\nBody\\nMore"));
            object notifier = toast.dToastNotifiers["App.A"];
            Assert.True(toast.Show("App.A", image, "Second"));

            Assert.Equal(ErrorCode.Sucessfully, toast.ErrorCode);
            // A second Show for the same id reuses the notifier stored at the first call.
            Assert.Same(notifier, Assert.Single(toast.dToastNotifiers).Value);
            Assert.Equal(2, toast.dToastToastList["App.A"].Count);
            string[] shown = Lines("Show");
            // The image path is turned into its file URI in src; TrimEnd drops a carriage return
            // left by splitting on '\n'.
            Assert.Equal("Show App.A: <toast><visual><binding template=\"ToastImageAndText03\"><image id=\"1\" src=\"" + new Uri(image).AbsoluteUri
                + "\" /><text id=\"1\">Title</text><text id=\"2\">Body</text></binding></visual></toast>", shown[0].TrimEnd());
            // Text with one part leaves the second text element empty.
            Assert.Contains("<text id=\"1\">Second</text><text id=\"2\" />", shown[1]);
        }

        [Fact]
        public void HideToast_HidesEveryToastOfTheIdAndForgetsIt()
        {
            pelravelToastNotification toast = OnWindows10();
            toast.Show("App.A", image, "One");
            toast.Show("App.A", image, "Two");
            toast.Show("App.B", image, "Three");

            Assert.True(toast.HideToast("App.A"));
            // Ids with no toasts, including the empty id, still return true.
            Assert.True(toast.HideToast("Unknown"));
            Assert.True(toast.HideToast(""));

            // Takes the first text of each hide line: both App.A toasts are hidden, in the order
            // they were shown.
            Assert.Equal(new[] { "One", "Two" }, Lines("Hide App.A:").Select(line => line.Split("<text id=\"1\">")[1].Split('<')[0]));
            Assert.Empty(Lines("Hide App.B:"));
            Assert.Equal(new[] { "App.B" }, toast.dToastNotifiers.Keys);
            Assert.Equal(new[] { "App.B" }, toast.dToastToastList.Keys);
        }

        [Fact]
        public void Release_HidesTheToastsOfEveryIdAndEmptiesBothMaps()
        {
            pelravelToastNotification toast = OnWindows10();
            toast.Show("App.A", image, "One");
            toast.Show("App.B", image, "Two");

            toast.Release();

            Assert.Single(Lines("Hide App.A:"));
            Assert.Single(Lines("Hide App.B:"));
            Assert.Empty(toast.dToastNotifiers);
            Assert.Empty(toast.dToastToastList);
        }

        /// <summary>
        /// An empty app id fails first; an empty, null or missing image fails next; text that is
        /// only the separator leaves both parts empty and fails.
        /// </summary>
        [Theory]
        [InlineData("", "image", "Text", ErrorCode.ApplicationId_Failed)]
        [InlineData("App.A", "", "Text", ErrorCode.ImagePath_Failed)]
        [InlineData("App.A", null, "Text", ErrorCode.ImagePath_Failed)]
        [InlineData("App.A", "/missing/pic.png", "Text", ErrorCode.ImagePath_Failed)]
        [InlineData("App.A", "image", "\\n", ErrorCode.ContentText_Failed)]
        public void Show_WithMissingInput_ReturnsFalseWithItsErrorCode(string appId, string imagePath, string text, ErrorCode expected)
        {
            pelravelToastNotification toast = OnWindows10();

            // "image" stands for the existing picture.
            Assert.False(toast.Show(appId, imagePath == "image" ? image : imagePath, text));

            Assert.Equal(expected, toast.ErrorCode);
            // A failed check returns before anything is printed.
            Assert.Empty(Lines("Show"));
        }

        [Fact]
        public void NotWindows10_IsNotSupportedAndShowsNothing()
        {
            pelravelToastNotification toast = new pelravelToastNotification();

            Assert.False(toast.Show("App.A", image, "Text"));

            Assert.Equal(ErrorCode.NotSupported, toast.ErrorCode);
            Assert.Empty(toast.dToastNotifiers);
            Assert.Empty(Lines("Show"));
        }
    }
}
