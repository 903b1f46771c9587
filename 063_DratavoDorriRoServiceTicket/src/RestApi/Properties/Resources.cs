using System.Drawing;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Properties
{
    /// <summary>
    /// Messages and the placeholder thumbnails of attachments that have no picture of their own.
    /// </summary>
    internal static class Resources
    {
        internal static string Error_MaxUploadSizeExceeded => "The upload exceeds the maximum allowed size.";

        internal static string DefaultThumbnailProviderl_no_attachment_specified => "No attachment specified.";

        internal static Bitmap Video => Placeholder(Color.DimGray);

        internal static Bitmap Attachment => Placeholder(Color.LightGray);

        private static Bitmap Placeholder(Color color)
        {
            var bitmap = new Bitmap(128, 128);
            using var graphics = Graphics.FromImage(bitmap);
            graphics.Clear(color);
            return bitmap;
        }
    }
}
