using System;
using System.IO;
using System.Net;

using Dratavo.Comm;

namespace Dratavo.DorriRo.Tunnel.Service.SupportFiles
{
    /// <summary>
    /// Serves the tunnel's own pages and scripts (such as the terminal page) from the SupportFiles
    /// folder beside the program: a request for a file name directly under the service path.
    /// </summary>
    public static class FileService
    {
        private static string Folder => Path.Combine(AppContext.BaseDirectory, "SupportFiles");

        public static bool IsFileRequest(HttpListenerContext context)
        {
            return GetFilePath(context) != null;
        }

        public static void Process(HttpListenerContext context)
        {
            var path = GetFilePath(context);
            var response = context.Response;
            try
            {
                var content = File.ReadAllBytes(path);
                response.ContentType = GetContentType(path);
                response.ContentLength64 = content.Length;
                response.OutputStream.Write(content, 0, content.Length);
            }
            catch (Exception ex)
            {
                Log.Error("Error serving support file {0}: {1}", path, ex.Message);
                response.StatusCode = (int)HttpStatusCode.NotFound;
            }

            response.Close();
        }

        private static string GetFilePath(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            var position = path.IndexOf(HttpTunnelService.ServicePath, StringComparison.OrdinalIgnoreCase);
            if (position < 0)
                return null;

            var name = Uri.UnescapeDataString(path.Substring(position + HttpTunnelService.ServicePath.Length));
            if (name.Length == 0 || name.IndexOfAny(new[] { '/', '\\' }) >= 0 || name.Contains(".."))
                return null;

            var file = Path.Combine(Folder, name);
            return File.Exists(file) ? file : null;
        }

        private static string GetContentType(string path)
        {
            return Path.GetExtension(path).ToLowerInvariant() switch
            {
                ".html" or ".htm" => "text/html",
                ".js" => "application/javascript",
                ".css" => "text/css",
                ".png" => "image/png",
                ".svg" => "image/svg+xml",
                ".ico" => "image/x-icon",
                _ => "application/octet-stream"
            };
        }
    }
}
