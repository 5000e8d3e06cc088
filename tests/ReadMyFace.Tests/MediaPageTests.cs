/*
 * Drives the media page end to end on a fresh App for each test. The constructor finds a free
 * loopback port, points App.FaceApiEndpoint at it, starts the listener there and writes the photo
 * file, all before the App is built. Each tap goes through Tap, which feeds the photo's path to
 * the picker on standard input, waits for the request, checks its body and sends the reply. The
 * page updates after the reply arrives, so the tests poll with WaitUntil before reading labels.
 * Dispose closes the listener and deletes the photo.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ReadMyFace.Host;
using Xamarin.Forms;
using Xunit;

namespace ReadMyFace.Tests
{
    /// <summary>
    /// Taps the media page's buttons through the host, answers the stand-in's question for a photo
    /// on the console, and plays the Face API with a loopback listener that answers what each test
    /// writes.
    /// </summary>
    public class MediaPageTests : IDisposable
    {
        /// <summary>
        /// A format string for one detected face, with doubled braces escaping the JSON's own. The
        /// placeholders fill in smile, glasses, happiness, sadness, eyeMakeup and lipMakeup, in
        /// that order. For example, string.Format(Face, 0.9, "NoGlasses", 0.8, 0.1, "true",
        /// "false") gives "smile":0.9 and "eyeMakeup":true; the last two values go in unquoted, so
        /// they become JSON booleans.
        /// </summary>
        const string Face = "[{{\"faceId\":\"1\",\"faceRectangle\":{{\"top\":1,\"left\":2,\"width\":3,\"height\":4}},"
            + "\"faceAttributes\":{{\"age\":31,\"gender\":\"female\",\"smile\":{0},\"glasses\":\"{1}\","
            + "\"emotion\":{{\"happiness\":{2},\"sadness\":{3}}},\"makeup\":{{\"eyeMakeup\":{4},\"lipMakeup\":{5}}}}}}}]";

        readonly StringWriter output = new StringWriter();
        readonly HttpListener listener = new HttpListener();
        readonly string photo = Path.GetTempFileName();
        /// <summary>
        /// Tap compares the request body with these bytes exactly, so the file and the check always
        /// agree.
        /// </summary>
        readonly byte[] photoBytes = { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
        readonly TextHost host;
        readonly MediaPage page;

        public MediaPageTests()
        {
            // Port 0 lets the system choose a free port. The port is read, then released so that
            // HttpListener can bind it.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            App.FaceApiEndpoint = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port;
            port.Stop();
            // HttpListener takes only prefixes that end in "/".
            listener.Prefixes.Add(App.FaceApiEndpoint + "/");
            listener.Start();
            File.WriteAllBytes(photo, photoBytes);

            Program.Install();
            Console.SetOut(output);
            var app = new App();
            host = new TextHost(app);
            // The carousel starts on the media page, so the cast holds at this point.
            page = (MediaPage)((MainPage)app.MainPage).CurrentPage;
        }

        public void Dispose()
        {
            listener.Close();
            File.Delete(photo);
        }

        [Fact]
        public async Task PickAPhotoWithOneFaceShowsWhatTheServiceRead()
        {
            // With smile 0.9, no glasses, happiness 0.8 above sadness 0.1, and eye makeup true,
            // the assertions below expect the smiling, happy, no-glasses and makeup texts.
            var request = await Tap("Pick a photo", string.Format(Face, 0.9, "NoGlasses", 0.8, 0.1, "true", "false"));

            Assert.Equal("YOUR_FACE_API_SUBSCRIPTION_KEY", request.Headers["Ocp-Apim-Subscription-Key"]);
            Assert.Equal("application/octet-stream", request.ContentType);
            Assert.Equal("/face/v1.0/detect", request.Url.AbsolutePath);
            Assert.Equal("?returnFaceAttributes=age,gender,smile,glasses,emotion,hair,makeup", request.Url.Query);
            // labelMakeup's showing is the signal that the reply was handled; the other labels are
            // read only after it appears.
            WaitUntil(() => Label("labelMakeup").IsVisible);
            Assert.True(Label("labelResult").IsVisible);
            Assert.Equal("You look like 31 and you're female.", Label("labelAgeGender").Text);
            Assert.Equal("You are smiling :)", Label("labelSmile").Text);
            Assert.Equal("Seems like you are happy today!", Label("labelHappiness").Text);
            Assert.False(Label("labelSadness").IsVisible);
            Assert.Equal("You don't wear glasses.", Label("labelGlasses").Text);
            Assert.Equal("Your makeup look fabulous!", Label("labelMakeup").Text);
        }

        [Fact]
        public async Task TakeAPhotoShowsTheOtherBranches()
        {
            // Here smile is 0.5, glasses are ReadingGlasses, happiness 0.2 is below sadness 0.8,
            // eye makeup is false and lip makeup is true; this gives the opposite text on each
            // label.
            await Tap("Take a photo", string.Format(Face, 0.5, "ReadingGlasses", 0.2, 0.8, "false", "true"));

            WaitUntil(() => Label("labelMakeup").IsVisible);
            Assert.Equal("You don't smile... Try it!", Label("labelSmile").Text);
            Assert.False(Label("labelHappiness").IsVisible);
            Assert.Equal("You don't look very happy today :(", Label("labelSadness").Text);
            Assert.Equal("You wear glasses. Looks good!", Label("labelGlasses").Text);
            Assert.Equal("You don't wear makeup- because you don't need it anyway!", Label("labelMakeup").Text);
        }

        [Theory]
        [InlineData("Pick a photo", "[]")]
        [InlineData("Pick a photo", "<html>Bad Gateway</html>")]
        [InlineData("Take a photo", "<html>Bad Gateway</html>")]
        public async Task NoFaceOrABodyThatIsNotJsonAlertsAndStopsTheSpinner(string button, string body)
        {
            // An empty face list and a body that is not JSON are both expected to end in the same
            // alert.
            await Tap(button, body);

            var spinner = page.FindByName<ActivityIndicator>("activityIndicator1");
            WaitUntil(() => !spinner.IsRunning);
            // Program.Install's subscriber prints an alert as "!! Title: Message [Cancel]", so the
            // alert is matched in that form.
            Assert.Contains("!! Failure: No face found... [Cancel]", output.ToString());
            Assert.False(Label("labelResult").IsVisible);
        }

        [Fact]
        public async Task ACancelAtThePickerSendsNothing()
        {
            var request = listener.GetContextAsync();
            // An empty line makes the picker stub return no file, which is how a cancel looks.
            Console.SetIn(new StringReader("\n"));
            host.Handle("Pick a photo");

            // The test passes only if no request reaches the listener within 300 ms.
            Assert.NotSame(request, await Task.WhenAny(request, Task.Delay(300)));
            Assert.False(page.FindByName<ActivityIndicator>("activityIndicator1").IsRunning);
        }

        /// <summary>
        /// Taps the button, gives the photo's path at the stand-in's question and answers the
        /// request that follows with the reply given; the request is returned once its body has
        /// been checked to be the photo's bytes.
        /// </summary>
        async Task<HttpListenerRequest> Tap(string button, string reply)
        {
            // The wait for the request starts before the tap.
            var pending = listener.GetContextAsync();
            // The picker stub reads this one line as the photo's path.
            Console.SetIn(new StringReader(photo + "\n"));
            host.Handle(button);
            // Fails if no request arrives within 5 seconds, because then the delay wins the race.
            Assert.Same(pending, await Task.WhenAny(pending, Task.Delay(5000)));
            var context = await pending;
            var body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            // The whole body is read first, so it is compared as one array with the photo's bytes.
            Assert.Equal(photoBytes, body.ToArray());
            var answer = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            // Closing the response sends the reply to the app.
            context.Response.Close();
            return context.Request;
        }

        Label Label(string name)
        {
            return page.FindByName<Label>(name);
        }

        /// <summary>
        /// Checks the condition every 20 ms and fails the test once 5 seconds have passed without
        /// it holding.
        /// </summary>
        static void WaitUntil(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.ElapsedMilliseconds < 5000, "the page did not change in time");
                Thread.Sleep(20);
            }
        }
    }
}
