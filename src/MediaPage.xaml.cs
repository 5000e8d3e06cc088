/*
 * Lets the user pick a photo or take one with the front camera, posts its bytes to the Face API
 * detect call, and turns the attributes of the first returned face into labels. Both handlers are
 * wired in the constructor and run the same sequence: hide every result label, get the photo, show
 * the spinner, copy the photo into memory, post it, then stop the spinner and fill the labels. An
 * exception in the request or while reading the reply ends in a catch that stops the spinner and
 * shows a failure alert. The handlers differ only in the photo source, so shared steps must change
 * in both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ReadMyFace
{
    public partial class MediaPage : ContentPage
    {
        
        public MediaPage()
        {
            InitializeComponent();
            // The heading label starts hidden so it appears only after a first successful result.
            labelResult.IsVisible = false;
            browsePhoto.Clicked += async (sender, args) =>
            {
                // Every result label is hidden first so labels from an earlier photo never linger;
                // happiness and sadness have no else branch below and rely on this reset to stay
                // hidden.
                labelResult.IsEnabled = false;
                labelResult.IsVisible = false;
                labelAgeGender.IsEnabled = false;
                labelAgeGender.IsVisible = false;
                labelSmile.IsEnabled = false;
                labelSmile.IsVisible = false;
                labelHappiness.IsEnabled = false;
                labelHappiness.IsVisible = false;
                labelSadness.IsEnabled = false;
                labelSadness.IsVisible = false;
                labelGlasses.IsEnabled = false;
                labelGlasses.IsVisible = false;
                labelMakeup.IsEnabled = false;
                labelMakeup.IsVisible = false;

                // Opens the gallery picker; PhotoSize.Medium has the plugin scale the picked image
                // down before it is returned.
                var photo = await CrossMedia.Current.PickPhotoAsync(
                    new PickMediaOptions
                    {
                        PhotoSize = PhotoSize.Medium
                    });

                // A null result, as when the picker is closed without a choice, ends the handler
                // before the spinner starts, leaving all labels hidden.
                if (photo == null)
                    return;

                this.activityIndicator1.IsVisible = true;
                this.activityIndicator1.IsEnabled = true;
                this.activityIndicator1.IsRunning = true;

                using (var memStream = new MemoryStream())
                using (var httpClient = new HttpClient())
                {
                    // The image is copied into memory so it can be sent as one byte array and the
                    // media file released before the network wait.
                    using (var photoStream = photo.GetStream())
                        photoStream.CopyTo(memStream);
                    photo.Dispose();

                    // The Face API reads its subscription key from this request header.
                    httpClient.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Key", "YOUR_FACE_API_SUBSCRIPTION_KEY");
                    // Only the attributes named here are returned; emotion and makeup are
                    // dereferenced below, so dropping either makes that read throw into the catch.
                    string queryString = "returnFaceAttributes=age,gender,smile,glasses,emotion,hair,makeup";
                    // The base address is joined to the path as is, so it should carry no trailing
                    // slash.
                    var uri = App.FaceApiEndpoint + "/face/v1.0/detect?" + queryString;

                    try
                    {
                        HttpResponseMessage response;

                        using (var content = new ByteArrayContent(memStream.ToArray()))
                        {
                            // Marks the body as raw image bytes, the form the detect call takes
                            // for an uploaded picture.
                            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");


                            // Awaiting frees the UI thread, and the handler resumes on it
                            // afterwards, which the label updates below rely on.
                            response = await httpClient.PostAsync(uri, content);

                        }
                        // An HTTP error is not detected here; its body is parsed like a normal result,
                        // and a failed request, like a body that is not JSON, ends in the catch below.
                        var contentStringAzure = await response.Content.ReadAsStringAsync();
                        // JToken.Parse only re-indents the reply for the log; the parsed token is
                        // not used further.
                        Console.WriteLine("\nAzure Response:\n\n{0}\n", JToken.Parse(contentStringAzure).ToString());

                        // A successful reply is a JSON array; a JSON object cannot be read as a
                        // List and throws here.
                        List<RootObject> faces = JsonConvert.DeserializeObject<List<RootObject>>(contentStringAzure);
                     
                        // Only faces[0] is read: extra faces are ignored, and an empty array (no
                        // face detected) makes this index throw, which shows the failure alert.
                        Console.WriteLine("III Debug Azure: Age: " + faces[0].faceAttributes.age.ToString());
                        Console.WriteLine("III Debug Azure: Gender: " + faces[0].faceAttributes.gender);

                        // All values are read before any label changes, so a missing field fails
                        // before the page shows a partial result.
                        var gender = faces[0].faceAttributes.gender;
                        var age = faces[0].faceAttributes.age;
                        var smiling = faces[0].faceAttributes.smile;
                        var glasses = faces[0].faceAttributes.glasses;
                        var happy = faces[0].faceAttributes.emotion.happiness;
                        var sad = faces[0].faceAttributes.emotion.sadness;
                        // Only eye makeup is consulted; lip makeup does not affect the message.
                        var makeup = faces[0].faceAttributes.makeup.eyeMakeup;

                        // The spinner stops before the labels appear; on the failure path the
                        // catch stops it instead.
                        this.activityIndicator1.IsEnabled = false;
                        this.activityIndicator1.IsVisible = false;
                        this.activityIndicator1.IsRunning = false;

                        labelResult.IsEnabled = true;
                        labelResult.IsVisible = true;

                        labelAgeGender.IsEnabled = true;
                        labelAgeGender.IsVisible = true;
                        // The double age is formatted by the current culture, so 27.0 prints as 27
                        // and 27.5 as 27.5 (27,5 under a comma-decimal culture); gender is
                        // inserted as the service sent it.
                        labelAgeGender.Text = "You look like " + age + " and you're " + gender + ".";

                        // The threshold is strict: a smile score of exactly 0.5 gives the
                        // not-smiling text, 0.51 the smiling one.
                        if (smiling > 0.5)
                        {
                            labelSmile.IsEnabled = true;
                            labelSmile.IsVisible = true;
                            labelSmile.Text = "You are smiling :)";
                        }
                        else
                        {
                            labelSmile.IsEnabled = true;
                            labelSmile.IsVisible = true;
                            labelSmile.Text = "You don't smile... Try it!";
                        }
                        // Without an else, a happiness score of 0.5 or less leaves this label
                        // hidden from the reset above.
                        if (happy > 0.5)
                        {
                            labelHappiness.IsEnabled = true;
                            labelHappiness.IsVisible = true;
                            labelHappiness.Text = "Seems like you are happy today!";
                        }
                        // Any glasses value other than the exact string NoGlasses, including null,
                        // counts as wearing glasses.
                        if (glasses == "NoGlasses")
                        {
                            labelGlasses.IsEnabled = true;
                            labelGlasses.IsVisible = true;
                            labelGlasses.Text = "You don't wear glasses.";
                        }
                        else
                        {
                            labelGlasses.IsEnabled = true;
                            labelGlasses.IsVisible = true;
                            labelGlasses.Text = "You wear glasses. Looks good!";
                        }
                        // Sadness is checked independently of happiness, so the code shows both
                        // labels if both scores exceed 0.5.
                        if (sad > 0.5)
                        {
                            labelSadness.IsEnabled = true;
                            labelSadness.IsVisible = true;
                            labelSadness.Text = "You don't look very happy today :(";
                        }
                        // eyeMakeup is a bool, so this branch sets one of exactly two texts.
                        if (makeup == true)
                        {
                            labelMakeup.IsEnabled = true;
                            labelMakeup.IsVisible = true;
                            labelMakeup.Text = "Your makeup look fabulous!";
                        }
                        else
                        {
                            labelMakeup.IsEnabled = true;
                            labelMakeup.IsVisible = true;
                            labelMakeup.Text = "You don't wear makeup- because you don't need it anyway!";
                        }

                   }
                    catch (Exception ex)
                    {
                        // The exception goes to the console only; the user sees just the generic
                        // alert.
                        Console.WriteLine(ex);

                        // The alert names a missing face whatever the exception was, so a network
                        // failure reads the same as an empty result.
                        DisplayAlert("Failure", "No face found...", "Cancel");
                        this.activityIndicator1.IsEnabled = false;
                        this.activityIndicator1.IsVisible = false;
                        this.activityIndicator1.IsRunning = false;
                        return;
                    }
                }
            };
            // Same sequence as the browse handler, with the camera as the photo source.
            takePhoto.Clicked += async (sender, args) =>
            {
                labelResult.IsEnabled = false;
                labelResult.IsVisible = false;
                labelAgeGender.IsEnabled = false;
                labelAgeGender.IsVisible = false;
                labelSmile.IsEnabled = false;
                labelSmile.IsVisible = false;
                labelHappiness.IsEnabled = false;
                labelHappiness.IsVisible = false;
                labelSadness.IsEnabled = false;
                labelSadness.IsVisible = false;
                labelGlasses.IsEnabled = false;
                labelGlasses.IsVisible = false;
                labelMakeup.IsEnabled = false;
                labelMakeup.IsVisible = false;
                // Opens the front camera; the photo is kept out of the album, stored under a
                // ReadMyFace directory and compressed at quality 75, and with
                // PhotoSize.MaxWidthHeight its longer side is limited to 2000 pixels.
                var photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "ReadMyFace",
                    SaveToAlbum = false,
                    CompressionQuality = 75,
                    CustomPhotoSize = 50,
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 2000,
                    DefaultCamera = CameraDevice.Front
                });

                // A null photo, as when the camera is closed without a shot, ends the handler with
                // every label still hidden.
                if (photo == null)
                    return;

                this.activityIndicator1.IsVisible = true;
                this.activityIndicator1.IsEnabled = true;
                this.activityIndicator1.IsRunning = true;

                using (var memStream = new MemoryStream())
                using (var httpClient = new HttpClient())
                {
                    using (var photoStream = photo.GetStream())
                        photoStream.CopyTo(memStream);
                    // The media file is released once its bytes are in memory; the request uses
                    // only the copy.
                    photo.Dispose();

                    httpClient.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Key", "YOUR_FACE_API_SUBSCRIPTION_KEY");
                    string queryString = "returnFaceAttributes=age,gender,smile,glasses,emotion,hair,makeup";
                    // Same address and attribute list as the browse handler; a change must be made
                    // in both.
                    var uri = App.FaceApiEndpoint + "/face/v1.0/detect?" + queryString;

                    try
                    {
                        HttpResponseMessage response;

                        using (var content = new ByteArrayContent(memStream.ToArray()))
                        {
                            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");


                            response = await httpClient.PostAsync(uri, content);

                        }
                        // An HTTP error status is not checked; a reply that is a JSON object
                        // rather than an array fails the List read below and reaches the catch.
                        var contentStringAzure = await response.Content.ReadAsStringAsync();
                        Console.WriteLine("\nAzure Response:\n\n{0}\n", JToken.Parse(contentStringAzure).ToString());

                        List<RootObject> faces = JsonConvert.DeserializeObject<List<RootObject>>(contentStringAzure);
                        
                        Console.WriteLine("III Debug Azure: Age: " + faces[0].faceAttributes.age.ToString());
                        Console.WriteLine("III Debug Azure: Gender: " + faces[0].faceAttributes.gender);

                        // Values are gathered before the labels change, as in the browse handler.
                        var gender = faces[0].faceAttributes.gender;
                        var age = faces[0].faceAttributes.age;
                        var smiling = faces[0].faceAttributes.smile;
                        var glasses = faces[0].faceAttributes.glasses;
                        var happy = faces[0].faceAttributes.emotion.happiness;
                        var sad = faces[0].faceAttributes.emotion.sadness;
                        var makeup = faces[0].faceAttributes.makeup.eyeMakeup;

                        this.activityIndicator1.IsEnabled = false;
                        this.activityIndicator1.IsVisible = false;
                        this.activityIndicator1.IsRunning = false;

                        labelResult.IsEnabled = true;
                        labelResult.IsVisible = true;

                        labelAgeGender.IsEnabled = true;
                        labelAgeGender.IsVisible = true;
                        labelAgeGender.Text = "You look like " + age + " and you're " + gender + ".";

                        // A smile score above 0.5, not equal to it, counts as smiling.
                        if (smiling > 0.5)
                        {
                            labelSmile.IsEnabled = true;
                            labelSmile.IsVisible = true;
                            labelSmile.Text = "You are smiling :)";
                        }
                        else
                        {
                            labelSmile.IsEnabled = true;
                            labelSmile.IsVisible = true;
                            labelSmile.Text = "You don't smile... Try it!";
                        }
                        // Happiness and sadness labels show only above 0.5 and otherwise stay
                        // hidden from the reset.
                        if (happy > 0.5)
                        {
                            labelHappiness.IsEnabled = true;
                            labelHappiness.IsVisible = true;
                            labelHappiness.Text = "Seems like you are happy today!";
                        }
                        // Exact, case-sensitive match: any other value means glasses.
                        if (glasses == "NoGlasses")
                        {
                            labelGlasses.IsEnabled = true;
                            labelGlasses.IsVisible = true;
                            labelGlasses.Text = "You don't wear glasses.";
                        }
                        else
                        {
                            labelGlasses.IsEnabled = true;
                            labelGlasses.IsVisible = true;
                            labelGlasses.Text = "You wear glasses. Looks good!";
                        }
                        if (sad > 0.5)
                        {
                            labelSadness.IsEnabled = true;
                            labelSadness.IsVisible = true;
                            labelSadness.Text = "You don't look very happy today :(";
                        }
                        if (makeup == true)
                        {
                            labelMakeup.IsEnabled = true;
                            labelMakeup.IsVisible = true;
                            labelMakeup.Text = "Your makeup look fabulous!";
                        }
                        else
                        {
                            labelMakeup.IsEnabled = true;
                            labelMakeup.IsVisible = true;
                            labelMakeup.Text = "You don't wear makeup- because you don't need it anyway!";
                        }

                    }
                    catch (Exception ex)
                    {
                        // Same failure path as the browse handler: log, alert, stop the spinner.
                        Console.WriteLine(ex);

                        DisplayAlert("Failure", "No face found...", "Cancel");
                        this.activityIndicator1.IsEnabled = false;
                        this.activityIndicator1.IsVisible = false;
                        this.activityIndicator1.IsRunning = false;
                        return;
                    }
                }
            };
        }
    }
}
