// Stand-in for the photo library and camera plugin, which NuGet doesn't serve and this machine has
// no device for: both calls ask on the console for the path of a photo file. The options are taken
// and not acted on.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new ConsoleMedia();
    }

    class ConsoleMedia : IMedia
    {
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options)
        {
            return Task.FromResult(AskForPhoto("Path of the photo to pick (empty to cancel): "));
        }

        /// <summary>
        /// The options are ignored: the plugin saves a camera photo under Directory, to the album
        /// when SaveToAlbum is set, and resizes and compresses it as asked, while this stub returns
        /// the chosen file unchanged.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult(AskForPhoto("Path of the photo the camera takes (empty to cancel): "));
        }

        static MediaFile AskForPhoto(string prompt)
        {
            while (true)
            {
                Console.Write(prompt);
                var path = Console.ReadLine()?.Trim();
                if (string.IsNullOrEmpty(path))
                    return null;
                if (File.Exists(path))
                    return new MediaFile(path);
                Console.WriteLine("No such file: " + path);
            }
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options);
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    public enum PhotoSize
    {
        Medium,
        MaxWidthHeight
    }

    public enum CameraDevice
    {
        Front
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public bool SaveToAlbum { get; set; }
        public int CompressionQuality { get; set; }
        public int CustomPhotoSize { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int? MaxWidthHeight { get; set; }
        public CameraDevice DefaultCamera { get; set; }
    }

    public class MediaFile : IDisposable
    {
        readonly string path;

        public MediaFile(string path)
        {
            this.path = path;
        }

        public Stream GetStream()
        {
            return new MemoryStream(File.ReadAllBytes(path));
        }

        public void Dispose()
        {
        }
    }
}
