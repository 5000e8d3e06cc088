/*
 * Builds the carousel page App shows first; InitializeComponent loads its XAML-defined content.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ReadMyFace
{
    public partial class MainPage : CarouselPage
    {        
        public MainPage()
        {
            InitializeComponent();
        }


        
    }
}
