/*
 * Tests of the app's start and its About page, each on a fresh App wrapped in a TextHost, with the
 * console's output caught in a writer. Taps are typed lines given to the host, and what the host
 * or platform prints is read back from that writer.
 */
using System;
using System.IO;
using System.Linq;
using ReadMyFace.Host;
using Xamarin.Forms;
using Xunit;

// The platform that host installs is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReadMyFace.Tests
{
    public class AppTests
    {
        readonly StringWriter output = new StringWriter();
        readonly App app;
        readonly TextHost host;

        public AppTests()
        {
            // Install must run before the first App is made; a second call returns at once.
            Program.Install();
            // Every console line that follows goes to the output writer, where the test reads it.
            Console.SetOut(output);
            app = new App();
            host = new TextHost(app);
        }

        [Fact]
        public void StartsWithTheMediaPageAndTheAboutPageInItsCarousel()
        {
            var carousel = Assert.IsType<MainPage>(app.MainPage);

            Assert.Collection(carousel.Children,
                page => Assert.IsType<MediaPage>(page),
                page => Assert.IsType<About>(page));
            Assert.IsType<MediaPage>(carousel.CurrentPage);
        }

        [Fact]
        public void AboutHandsThePrivacyPolicyAndTheStorePageToThePlatform()
        {
            // ">" moves the carousel from the media page to About; the next two lines tap buttons
            // there by their visible text.
            host.Handle(">");
            host.Handle("Privacy policy");
            host.Handle("Rate this app");

            // The output is split on '\n' only, so each line may end in '\r' from WriteLine; the
            // '\r' is trimmed before the comparison.
            var opened = output.ToString().Split('\n').Where(line => line.StartsWith("Opening ")).ToArray();
            Assert.Equal(new[]
            {
                "Opening https://www.iubenda.com/privacy-policy/00000000",
                "Opening https://play.google.com/store/apps/details?id=com.example.facereader"
            }, opened.Select(line => line.TrimEnd('\r')));
        }
    }
}
