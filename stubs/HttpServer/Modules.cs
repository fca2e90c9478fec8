// Stand-in for the HTTP server library's modules and file resources.
using System;
using System.Collections.Generic;
using System.IO;
using HttpServer.Resources;

namespace HttpServer.Modules
{
    public interface IModule
    {
        ProcessingResult Process(RequestContext context);
    }

    /// <summary>
    /// Sends the file that the resource provider finds for the request's path, typed by its extension
    /// from the stand-in's own small table whatever useDefaultMimeTypes says.
    /// </summary>
    public class FileModule : IModule
    {
        private static readonly Dictionary<string, string> s_contentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html" }, { ".htm", "text/html" }, { ".css", "text/css" }, { ".js", "application/javascript" },
            { ".json", "application/json" }, { ".png", "image/png" }, { ".jpg", "image/jpeg" }, { ".gif", "image/gif" }
        };
        private readonly ResourceProvider m_resources;

        public FileModule(ResourceProvider resources, bool useDefaultMimeTypes)
        {
            m_resources = resources;
        }

        public ProcessingResult Process(RequestContext context)
        {
            string path = m_resources.Find(context.Request.Uri.AbsolutePath);
            if (path == null)
            {
                return ProcessingResult.Continue;
            }
            string contentType;
            byte[] bytes = File.ReadAllBytes(path);
            context.Response.ContentType.Value = s_contentTypes.TryGetValue(Path.GetExtension(path), out contentType) ? contentType : "application/octet-stream";
            context.Response.ContentLength.Value = bytes.Length;
            context.Response.Body.Write(bytes, 0, bytes.Length);
            return ProcessingResult.SendResponse;
        }
    }
}

namespace HttpServer.Resources
{
    public class ResourceProvider
    {
        private readonly List<FileResources> m_resources = new List<FileResources>();

        public void Add(FileResources resources)
        {
            m_resources.Add(resources);
        }

        internal string Find(string uriPath)
        {
            foreach (FileResources resources in m_resources)
            {
                string path = resources.Find(uriPath);
                if (path != null)
                {
                    return path;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Maps the paths under a prefix to the files under a folder.
    /// </summary>
    public class FileResources
    {
        private readonly string m_prefix;
        private readonly string m_folder;

        public FileResources(string prefix, string folder)
        {
            m_prefix = prefix.TrimEnd('/') + "/";
            m_folder = folder;
        }

        internal string Find(string uriPath)
        {
            if (!uriPath.StartsWith(m_prefix, StringComparison.Ordinal))
            {
                return null;
            }
            string path = Path.Combine(m_folder, Uri.UnescapeDataString(uriPath.Substring(m_prefix.Length)));
            return File.Exists(path) ? path : null;
        }
    }
}
