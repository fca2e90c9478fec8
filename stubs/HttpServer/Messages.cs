// Stand-in for the HTTP server library's request and response messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using HttpServer.Headers;

namespace HttpServer.Messages
{
    public class Request
    {
        internal Request(HttpListenerRequest request)
        {
            Uri = request.Url;
            Method = request.HttpMethod;
            Headers = new HeaderCollection(request.Headers);
        }

        public Uri Uri { get; private set; }
        public string Method { get; private set; }
        public HeaderCollection Headers { get; private set; }
    }

    public class Response
    {
        private readonly List<IHeader> m_headers = new List<IHeader>();
        private readonly MemoryStream m_body = new MemoryStream();

        internal Response()
        {
            Status = HttpStatusCode.OK;
            ContentType = new StringHeader("Content-Type", "text/html");
            ContentLength = new Header<long>("Content-Length", 0);
        }

        internal Response(HttpStatusCode status, string message) : this()
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            Status = status;
            ContentType.Value = "text/plain; charset=utf-8";
            ContentLength.Value = bytes.Length;
            m_body.Write(bytes, 0, bytes.Length);
        }

        public HttpStatusCode Status { get; set; }
        public StringHeader ContentType { get; private set; }
        public Header<long> ContentLength { get; private set; }

        public Stream Body
        {
            get { return m_body; }
        }

        public void Add(IHeader header)
        {
            m_headers.Add(header);
        }

        internal void Send(HttpListenerResponse response, string method)
        {
            response.StatusCode = (int)Status;
            response.ContentType = ContentType.Value;
            foreach (IHeader header in m_headers)
            {
                response.AddHeader(header.Name, header.ToString());
            }
            // HEAD and 304 answers carry no body.
            if (method != HttpServer.Method.Head && Status != HttpStatusCode.NotModified)
            {
                response.ContentLength64 = ContentLength.Value;
                response.OutputStream.Write(m_body.GetBuffer(), 0, (int)ContentLength.Value);
            }
            response.Close();
        }
    }
}
