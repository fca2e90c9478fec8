// Stand-in for the HTTP server library (not served by any registry): a small server on
// System.Net.HttpListener. The modules run in the order added until one sends the response.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;
using HttpServer.Messages;
using HttpServer.Modules;

namespace HttpServer
{
    public enum ProcessingResult
    {
        Continue,
        SendResponse
    }

    public static class Method
    {
        public const string Head = "HEAD";
    }

    public class HttpException : Exception
    {
        public HttpException(HttpStatusCode code, string message) : base(message)
        {
            Code = code;
        }

        public HttpStatusCode Code { get; private set; }
    }

    public class RequestContext
    {
        internal RequestContext(HttpListenerRequest request)
        {
            Request = new Request(request);
            Response = new Response();
        }

        public Request Request { get; private set; }
        public Response Response { get; internal set; }
    }

    public class Server
    {
        private readonly List<HttpListener> m_listeners = new List<HttpListener>();
        private readonly List<IModule> m_modules = new List<IModule>();

        public void Add(HttpListener listener)
        {
            m_listeners.Add(listener);
        }

        public void Add(IModule module)
        {
            m_modules.Add(module);
        }

        public void Start(int backlog)
        {
            foreach (HttpListener listener in m_listeners)
            {
                listener.Start(this);
            }
        }

        public void Stop()
        {
            foreach (HttpListener listener in m_listeners)
            {
                listener.Stop();
            }
        }

        internal void Process(HttpListenerContext httpContext)
        {
            RequestContext context = new RequestContext(httpContext.Request);
            try
            {
                ProcessingResult result = ProcessingResult.Continue;
                for (int i = 0; i < m_modules.Count && result == ProcessingResult.Continue; i++)
                {
                    result = m_modules[i].Process(context);
                }
                if (result == ProcessingResult.Continue)
                {
                    throw new HttpException(HttpStatusCode.NotFound, "Not found: " + context.Request.Uri.AbsolutePath);
                }
            }
            catch (Exception e)
            {
                HttpException httpException = e as HttpException;
                context.Response = new Response(httpException == null ? HttpStatusCode.InternalServerError : httpException.Code, e.Message);
            }
            context.Response.Send(httpContext.Response, context.Request.Method);
        }
    }

    public class HttpListener
    {
        private readonly System.Net.HttpListener m_listener = new System.Net.HttpListener();

        private HttpListener(string prefix)
        {
            m_listener.Prefixes.Add(prefix);
        }

        public static HttpListener Create(IPAddress address, int port)
        {
            string host = IPAddress.Any.Equals(address) ? "*" : address.ToString();
            return new HttpListener("http://" + host + ":" + port + "/");
        }

        internal void Start(Server server)
        {
            m_listener.Start();
            Thread thread = new Thread(delegate ()
            {
                while (m_listener.IsListening)
                {
                    try
                    {
                        server.Process(m_listener.GetContext());
                    }
                    catch (Exception e)
                    {
                        // A client that goes away mid-answer ends only its own request.
                        Trace.TraceError(e.ToString());
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        internal void Stop()
        {
            m_listener.Close();
        }
    }
}
