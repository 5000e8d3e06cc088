/*
 * Sets up the application with the carousel MainPage as its start page, keeps the Face API base
 * address that the media page reads, and defines the classes Newtonsoft.Json fills from each face
 * the detect call returns. The property names follow the service's JSON keys. A property whose
 * name matches no key is simply left at its default.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ReadMyFace
{
    public class App : Application
    {
        /// <summary>
        /// The Face API's base address, which both handlers of the media page post to; the
        /// environment variable FACE_API_ENDPOINT points it at another server.
        /// </summary>
        public static string FaceApiEndpoint { get; set; } =
            Environment.GetEnvironmentVariable("FACE_API_ENDPOINT") ?? "https://westeurope.api.cognitive.microsoft.com";

        /// <summary>
        /// The lifecycle overrides below are empty, so choosing the first page is the only setup.
        /// </summary>
        public App ()
        {
            MainPage = new MainPage();
        }

        protected override void OnStart ()
        {
            // Handle when your app starts
        }

        protected override void OnSleep ()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume ()
        {
            // Handle when your app resumes
        }
    }

    public class FaceRectangle
    {
        public int top { get; set; }
        public int left { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    /// <summary>
    /// Per-emotion scores; the media page compares only happiness and sadness against 0.5.
    /// </summary>
    public class Emotion
    {
        public double anger { get; set; }
        public double contempt { get; set; }
        public double disgust { get; set; }
        public double fear { get; set; }
        public double happiness { get; set; }
        public double neutral { get; set; }
        public double sadness { get; set; }
        public double surprise { get; set; }
    }

    public class Makeup
    {
        public bool eyeMakeup { get; set; }
        public bool lipMakeup { get; set; }
    }

    public class HairColor
    {
        public string color { get; set; }
        public double confidence { get; set; }
    }

    public class Hair
    {
        public double bald { get; set; }
        public bool invisible { get; set; }
        public List<HairColor> hairColor { get; set; }
    }

    /// <summary>
    /// A reference-type member missing from the reply is null here. Reading through it (emotion,
    /// makeup) then throws on the media page, which shows its failure alert.
    /// </summary>
    public class FaceAttributes
    {
        public double smile { get; set; }
        public string gender { get; set; }
        public double age { get; set; }
        public string glasses { get; set; }
        public Emotion emotion { get; set; }
        public Makeup makeup { get; set; }
        public Hair hair { get; set; }

    }

    /// <summary>
    /// One element of the JSON array the detect call returns, one per detected face.
    /// </summary>
    public class RootObject
    {
        public string faceId { get; set; }
        public FaceRectangle faceRectangle { get; set; }
        public FaceAttributes faceAttributes { get; set; }

    }
}
