/*
 * Handles the about page's two taps; each passes a fixed address to Device.OpenUri, which opens it
 * outside the app: the privacy policy or the app's store listing.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ReadMyFace
{
    public partial class About : ContentPage
    {
        public About()
        {
            InitializeComponent();
        }

        void OpenPrivacy(object sender, EventArgs e)
        {
        Device.OpenUri(new System.Uri("https://www.iubenda.com/privacy-policy/00000000"));
        }

        void ReviewApp(object sender, EventArgs e)
        {
        Device.OpenUri(new System.Uri("https://play.google.com/store/apps/details?id=com.example.facereader"));
        }
    }
}
