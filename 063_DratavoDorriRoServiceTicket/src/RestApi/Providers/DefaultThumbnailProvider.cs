/*
 * Produces thumbnails for uploaded attachments and caches them next to the uploads. The last
 * dot-separated segment of the file name picks the route: MP4 files use a frame read by
 * Mp4Extractor, known image extensions are decoded from disk, and anything else gets the built-in
 * Attachment icon. CalculateDimensions fills in missing sizes from the source aspect ratio,
 * defaulting the longer side to 42 pixels. A successfully built thumbnail is written as
 * "<id>_width{W}_height{H}.thumb", which GetThumbnail reads on later calls and DeleteThumbnails
 * removes by pattern; fallback icons are resized each time and not saved. GetThumbnail returns a
 * PNG or GIF memory stream and also passes newly built ones to the repository.
 */
using log4net;
using Dratavo.Utilities;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Providers;
using Dratavo.DorriRo.Service.Ticket.RestApi.Properties;
using Dratavo.DorriRo.Service.Ticket.RestApi.Providers.Transformations;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers
{
    public class DefaultThumbnailProvider :
        IThumbnailProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DefaultThumbnailProvider));

        /// <summary>
        /// Receives only thumbnails that GetThumbnail had to build, never ones loaded from the
        /// cache file.
        /// </summary>
        private IRepositoryProvider _repository;

        public DefaultThumbnailProvider(IFolderProvider folderProvider, IRepositoryProvider repository)
        {
            FolderProvider = folderProvider;
            _repository = repository;
        }

        private IFolderProvider FolderProvider { get; set; }
        private string UploadsPath => FolderProvider.GetUploadPath();

        #region - Extracted Methods -

        /// <summary>
        /// Decided by the text after the last dot alone, ignoring case; the file contents are not
        /// inspected.
        /// </summary>
        private static bool IsMp4(string filename)
        {
            Log.TraceBegin();

            var isMp4 = false;

            if (GetExtension(filename) == "MP4")
            {
                isMp4 = true;
            }

            Log.TraceEnd();
            return isMp4;
        }

        private static string GetExtension(string filename)
        {
            Log.TraceBegin();

            // Splits on every dot and keeps the last piece, so "clip.final.mp4" gives "MP4" and a
            // name with no dot gives the whole name upper-cased.
            string extension = filename.ToUpperInvariant().Split('.').LastOrDefault();

            Log.TraceEnd();
            return extension;
        }

        private static bool IsImage(string filename)
        {
            Log.TraceBegin();

            var isImage = false;

            // Uses the same last-segment rule as GetExtension. Only these eight extensions count
            // as images, so "TIFF" or "WEBP" fall through to the generic icon.
            switch (filename.ToUpperInvariant().Split('.').LastOrDefault())
            {
                case "PNG":
                case "JPG":
                case "JPE":
                case "JIF":
                case "GIF":
                case "BMP":
                case "JPEG":
                case "JFIF":
                    isImage = true;
                    break;
                default:
                    break;
            }

            Log.TraceEnd();
            return isImage;
        }

        /// <summary>
        /// The requested sizes are value copies here, so CalculateDimensions changes only locals,
        /// and the results leave through the out parameters.
        /// </summary>
        private static void PopulateImageBoundsWithOriginalDimensions(int? thumbnailWidth, int? thumbnailHeight, int originalWidth, int originalHeight, out int? widthValue, out int? heightValue)
        {
            CalculateDimensions(ref thumbnailWidth, ref thumbnailHeight, originalWidth, originalHeight);
            widthValue = thumbnailWidth;
            heightValue = thumbnailHeight;
        }

        /// <summary>
        /// Fills in whichever requested side is null so the thumbnail keeps the source aspect
        /// ratio; a side the caller set is never changed. Integer division truncates, and lifted
        /// int? arithmetic leaves a side null if any operand is null.
        /// </summary>
        private static void CalculateDimensions(ref int? thumbnailWidth, ref int? thumbnailHeight, int? originalWidth, int? originalHeight)
        {
            Log.TraceBegin();

            if (thumbnailHeight is null && thumbnailWidth is null)
            {

                if (originalWidth is not null && originalHeight is not null)
                {
                    // With no size requested, the longer side becomes 42, and a square goes to the
                    // else branch. Example 800x600: width 42, then height = 42 * 600 / 800 = 31.
                    if (originalWidth > originalHeight)
                    {
                        thumbnailWidth = 42;
                    }
                    else
                    {
                        thumbnailHeight = 42;
                    }
                }
                else
                {
                    // Without original dimensions there is nothing to scale by, so both sides
                    // default to 42.
                    thumbnailHeight = thumbnailWidth = 42;
                }
            }

            if (thumbnailHeight is null)
            {
                Log.InfoFormat("{0} is calculated based on the {1} and original image aspect ratio", "height", "width");

                // Example: width 100 for a 400x200 source gives height 100 * 200 / 400 = 50.
                thumbnailHeight = thumbnailWidth * originalHeight / originalWidth;
            }

            if (thumbnailWidth is null)
            {
                Log.InfoFormat("{0} is calculated based on the {1} and original image aspect ratio", "width", "height");
                // Example: a 600x800 portrait with height 42 gives width 42 * 600 / 800 = 31.
                thumbnailWidth = thumbnailHeight * originalWidth / originalHeight;
            }

            Log.TraceEnd();
        }

        /// <summary>
        /// The cache name uses the requested sizes, not the computed ones, and writes a null size
        /// as 0; ".../abc" with width 100 and no height becomes ".../abc_width100_height0.thumb".
        /// DeleteThumbnails matches this exact pattern.
        /// </summary>
        private static string GetThumbfileName(int? widthValue, int? heightValue, string localImagePath)
        {
            Log.TraceBegin();
            localImagePath = RemoveExtension(localImagePath);
            string thumbnailFileName = Path.ChangeExtension(string.Format(CultureInfo.InvariantCulture, "{0}_width{1}_height{2}", localImagePath, widthValue.GetValueOrDefault(), heightValue.GetValueOrDefault()), "thumb");

            Log.TraceEnd();
            return thumbnailFileName;
        }

        private static string RemoveExtension(string localImagePath)
        {
            if (Path.HasExtension(localImagePath))
            {
                // Cuts at the last dot; Path.HasExtension looks only at the final path segment, so
                // a dot in a directory name alone leaves the path unchanged.
                localImagePath = localImagePath[..localImagePath.LastIndexOf('.')];
            }

            return localImagePath;
        }

        /// <summary>
        /// Returns a resized frame with isValid true. When the file is missing, no frame is read,
        /// or extraction throws, it returns the built-in Video image with isValid false, which the
        /// caller resizes but does not cache.
        /// </summary>
        private static Image CreateVideoThumbnail(int? width, int? height, string path, string filetype, out bool isValid)
        {
            Log.TraceBegin();

            isValid = true;

            Image thumbImage = null;
            Image screenShot = null;

            if (File.Exists(path))
            {
                try
                {
                    Log.Info("Attempting to get a screenshot from a video");

                    using (Mp4Extractor video = new Mp4Extractor(path))
                    {
                        // Only the first frame returned by the extractor is used.
                        screenShot = video.ReadNextFrame();

                        if (screenShot is not null)
                        {
                            thumbImage = CreateImageThumbnail(width, height,
                                screenShot);
                        }
                    }
                }
                catch (Exception)
                {
                    Log.Info("Getting a screenshot from a video did not work, reverting to default thumbnail.");
                    thumbImage = Resources.Video;
                    isValid = false;
                }
                finally
                {
                    // The frame can be disposed here because GetThumbnailImage returned a separate
                    // image, so thumbImage stays usable.
                    screenShot?.Dispose();
                }
            }

            if (thumbImage == null)
            {
                thumbImage = Resources.Video;
                isValid = false;
            }

            Log.TraceEnd();
            return thumbImage;
        }

        private static Image CreateImageThumbnail(int? width, int? height, Image screenShot)
        {
            Log.TraceBegin();

            // Passing the source size lets CalculateDimensions fill any side the caller left null
            // before resizing.
            CalculateDimensions(ref width, ref height, screenShot.Width, screenShot.Height);

            Image shrinkImage;

            if (width is not null && height is not null)
            {
                // The abort callback and IntPtr.Zero are the arguments GetThumbnailImage expects;
                // the result is a new image owned by the caller.
                shrinkImage = screenShot.GetThumbnailImage(width.Value, height.Value, () => false, IntPtr.Zero);
            }
            else
            {
                throw new ArgumentNullException(width is null ? "width" : "height");
            }

            Log.TraceEnd();
            return shrinkImage;
        }

        /// <summary>
        /// Decode or resize failures are logged and give the built-in Attachment image with isValid
        /// false. Image.FromFile reports an unsupported or corrupt format as OutOfMemoryException,
        /// so that type is caught here too.
        /// </summary>
        private static Image CreateRegularImageThumbnails(int? width, int? height, string path, out bool isValid)
        {
            Log.TraceBegin();

            isValid = true;
            Image thumbImage = null;
            Image shrinkImage = null;
            try
            {
                shrinkImage = Image.FromFile(path);
                thumbImage = CreateImageThumbnail(width, height, shrinkImage);
            }
            catch (OutOfMemoryException ex)
            {
                Log.Error(ex.Message);
            }
            catch (FileNotFoundException ex)
            {
                Log.Error(ex.Message);
            }
            catch (ArgumentException ex)
            {
                Log.Error(ex.Message);
            }
            finally
            {
                // The decoded source is disposed in every case; only the resized copy leaves this
                // method.
                shrinkImage?.Dispose();
            }

            if (thumbImage == null)
            {
                thumbImage = Resources.Attachment;
                isValid = false;
            }

            Log.TraceEnd();
            return thumbImage;
        }

        private static void SaveThumbnail(string thumbImagePath, Image thumbImage)
        {
            Log.TraceBegin();
            if (thumbImage == null)
            {
                throw new ArgumentNullException(nameof(thumbImage));
            }

            // No ImageFormat is passed, so Image.Save picks the encoding from the image itself,
            // not from the .thumb extension.
            thumbImage.Save(thumbImagePath);
            Log.TraceEnd();
        }

        #endregion

        /// <summary>
        /// Encodes into a MemoryStream as PNG when the first frame dimension holds one frame, and
        /// as GIF when it holds several; the input image stays owned by the caller.
        /// </summary>
        private static MemoryStream GetImageAsMemoryStream(Image attachmentImage)
        {
            if (attachmentImage == null)
            {
                throw new ArgumentNullException("image");
            }

            Image ownedImage = null;

            // With the GifThumbnail toggle off, the image is first redrawn at its own size into a
            // new image, which this method owns and disposes after encoding.
            if (!FeatureToggles.IsEnabled("GifThumbnail"))
            {
                attachmentImage = ownedImage = attachmentImage.GetThumbnailImage(attachmentImage.Width, attachmentImage.Height,
                    () => false, IntPtr.Zero);
            }

            MemoryStream resultStream = new MemoryStream();

            if (1 == attachmentImage.GetFrameCount(new FrameDimension(attachmentImage.FrameDimensionsList[0])))
            {
                attachmentImage.Save(resultStream, ImageFormat.Png);
            }
            else
            {
                attachmentImage.Save(resultStream, ImageFormat.Gif);
            }

            // Rewound so readers start from the first byte.
            resultStream.Position = 0;

            ownedImage?.Dispose();

            return resultStream;
        }

        /// <inheritdoc />
        public Stream GetThumbnail(string attachmentId,
            string fileName,
            int? width,
            int? height)
        {
            // A cached .thumb file for the same requested sizes is loaded if one exists; otherwise
            // CreateThumbnail builds the image and the encoded stream also goes to the repository.
            // If fileName fails the IsNullOrEmpty check on that path, CreateThumbnail returns
            // null, which GetImageAsMemoryStream rejects with ArgumentNullException.
            Log.TraceBegin();

            if (attachmentId == null)
            {
                throw new ArgumentNullException(nameof(attachmentId));
            }

            if (attachmentId.IsNullOrEmpty())
            {
                throw new ArgumentException(
                    Resources.DefaultThumbnailProviderl_no_attachment_specified, nameof(attachmentId));
            }

            using (FolderProvider.AccessStorageFolder(false))
            {
                Image thumbImage;
                var localImagePath = Path.Combine(UploadsPath, attachmentId);

                // Passing this precomputed name lets CreateThumbnail write to exactly the file
                // this check looks for.
                var thumbnailFileName = GetThumbfileName(width, height, localImagePath);

                var thumbnailMissing = false;

                if (!File.Exists(thumbnailFileName))
                {
                    Log.Info("Thumbnail file was not found, attempting to create one.");

                    thumbImage = CreateThumbnail(fileName, localImagePath, width, height, thumbnailFileName);

                    thumbnailMissing = true;
                }
                else
                {
                    Log.Info("Thumbnail file found, loading it.");

                    thumbImage = Image.FromFile(thumbnailFileName);
                }

                var resultStream = GetImageAsMemoryStream(thumbImage);

                if (thumbnailMissing)
                {
                    _repository.SaveThumbnail(resultStream, attachmentId);
                }

                // Safe to dispose now because the stream already holds the encoded bytes.
                thumbImage?.Dispose();

                Log.TraceEnd();
                return resultStream;
            }
        }

        /// <inheritdoc />
        public Image CreateThumbnail(string fileName, string filePath)
        {
            // Both sizes are null, so CalculateDimensions sets the longer side to 42.
            return CreateThumbnail(fileName, filePath, default, default);
        }

        /// <inheritdoc />
        public Image CreateThumbnail(string fileName, string filePath, int? width, int? height)
        {
            // A null thumbFilePath makes the main overload derive the cache name from filePath.
            return CreateThumbnail(fileName, filePath, width, height, null);
        }

        /// <inheritdoc />
        public Image CreateThumbnail(string fileName, string filePath, int? width, int? height, string thumbFilePath)
        {
            // The helper's isValid flag decides caching. A real thumbnail, already sized, is saved
            // to thumbFilePath and returned. A fallback icon is resized to the requested sizes and
            // returned without being saved. When fileName fails the IsNullOrEmpty check, null is
            // returned.
            Log.TraceBegin();

            // Built by the same rule GetThumbnail uses, so later lookups find the saved file.
            thumbFilePath ??= GetThumbfileName(width, height, filePath);

            Image thumbImage = null;

            if (!fileName.IsNullOrEmpty())
            {
                Image screenShot;
                bool isValid;
                // The route depends only on fileName, while the bytes are read from filePath.
                if (IsMp4(fileName))
                {
                    Log.Info("Creating a thumbnail for a video");

                    var extension = GetExtension(fileName);
                    screenShot = CreateVideoThumbnail(width, height, filePath, extension, out isValid);
                    if (screenShot == null)
                    {
                        Log.Info("Creating a thumbnail for an empty video video");
                        screenShot = Resources.Video;
                        isValid = false;
                    }
                }
                else if (IsImage(fileName))
                {
                    Log.Info("Creating a thumbnail for an image");
                    screenShot = CreateRegularImageThumbnails(width, height, filePath, out isValid);
                }
                else
                {
                    Log.Info("Creating a thumbnail for a file");
                    screenShot = Resources.Attachment;
                    isValid = false;
                }

                if (isValid)
                {
                    thumbImage = screenShot;
                    SaveThumbnail(thumbFilePath, thumbImage);
                }
                else
                {
                    thumbImage = CreateImageThumbnail(width, height, screenShot);
                }
            }

            Log.TraceEnd();
            return thumbImage;
        }

        /// <inheritdoc />
        public void DeleteThumbnails(string attachmentId)
        {
            // Removes every cached size of one attachment; a file that cannot be deleted is logged
            // and the loop moves on to the rest.
            Log.TraceBegin();

            if (attachmentId == null)
            {
                throw new ArgumentNullException(nameof(attachmentId));
            }

            // Stripped so the prefix matches the name GetThumbfileName produced, which also drops
            // the extension.
            attachmentId = RemoveExtension(attachmentId);

            using (FolderProvider.AccessStorageFolder(false))
            {
                // Example: id "abc" gives "abc_width*_height*.thumb", matching
                // "abc_width100_height0.thumb" and every other size of that attachment.
                var pattern = string.Format(CultureInfo.InvariantCulture, "{0}_width*_height*.thumb", attachmentId);
                var directory = new DirectoryInfo(UploadsPath);

                foreach (var file in directory.EnumerateFiles(pattern))
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (IOException ex)
                    {
                        Log.Error(ex.Message);
                    }
                    catch (System.Security.SecurityException ex)
                    {
                        Log.Error(ex.Message);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        Log.Error(ex.Message);
                    }
                }
            }

            Log.TraceEnd();
        }

        /// <summary>
        /// Resizes the built-in Attachment icon with the same sizing rules and encodes it, caching
        /// nothing. Both images are disposed on return, after the stream already holds the encoded
        /// bytes.
        /// </summary>
        public Stream GetDefaultThumbnail(int? width, int? height)
        {
            Log.TraceBegin();

            using Bitmap shrinkImage = Resources.Attachment;
            using var screenShot = CreateImageThumbnail(width, height, shrinkImage);

            var resultStream = GetImageAsMemoryStream(screenShot);

            Log.TraceEnd();
            return resultStream;
        }
    }
}
