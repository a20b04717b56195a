// Stands in for the Android platform: Android.Media.ExifInterface, reading and writing the JPEG's UserComment with ImageSharp.
using System;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Metadata.Profiles.Exif;

namespace Android.Media
{
    public class ExifInterface : Java.Lang.Object
    {
        // The only tag the app reads and writes.
        private const string UserComment = "UserComment";

        private readonly string path;
        private string userComment;

        public ExifInterface(string filename)
        {
            path = filename;
            userComment = Image.Identify(filename)?.Metadata.ExifProfile?.GetValue(ExifTag.UserComment)?.Value.Text;
        }

        public string GetAttribute(string tag)
        {
            CheckTag(tag);
            return userComment;
        }

        // As on Android, the value is kept until SaveAttributes writes it to the file.
        public void SetAttribute(string tag, string value)
        {
            CheckTag(tag);
            userComment = value;
        }

        // ImageSharp re-encodes the picture to write the EXIF block, so the quality is kept high.
        public void SaveAttributes()
        {
            using (Image image = Image.Load(path))
            {
                ExifProfile exif = image.Metadata.ExifProfile ?? new ExifProfile();
                if (userComment == null)
                    exif.RemoveValue(ExifTag.UserComment);
                else
                    exif.SetValue(ExifTag.UserComment, new EncodedString(EncodedString.CharacterCode.ASCII, userComment));
                image.Metadata.ExifProfile = exif;
                image.SaveAsJpeg(path, new JpegEncoder { Quality = 100 });
            }
        }

        private static void CheckTag(string tag)
        {
            if (tag != UserComment)
                throw new NotSupportedException("Only the UserComment tag is stood in for: " + tag);
        }
    }
}
