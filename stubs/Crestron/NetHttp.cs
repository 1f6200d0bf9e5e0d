// Stand-in for the SIMPL# HTTP server (Crestron.SimplSharp.Net.Http), handed to .NET's HttpListener.
using System;
using System.Net;
using System.Threading.Tasks;

namespace Crestron.SimplSharp.Net.Http
{
    public delegate void OnHttpRequestHandler(object sender, OnHttpRequestArgs e);

    public class HttpServer
    {
        HttpListener _listener;

        public event OnHttpRequestHandler OnHttpRequest;
        public int Port { get; set; }
        public bool BindV4 { get; set; } = true;
        public bool BindV6 { get; set; }
        public HttpServerBinding BindingV4 { get; } = new HttpServerBinding();

        /// <summary>Listens on Port on every address; throws when the port is taken.</summary>
        public void Open()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + Port + "/");
            listener.Start();
            _listener = listener;
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (true)
            {
                var context = await _listener.GetContextAsync();
                // Only the method and the path reach the handler in this stub; the SIMPL# request
                // also carries the request headers and body.
                var args = new OnHttpRequestArgs(context.Request.HttpMethod, context.Request.Url.AbsolutePath);
                Runtime.Run(() => { var h = OnHttpRequest; if (h != null) h(this, args); });
                using (var response = context.Response)
                {
                    if (args.Response.ContentStream != null)
                        using (var s = args.Response.ContentStream) s.CopyTo(response.OutputStream);
                }
            }
        }
    }

    public class HttpServerBinding
    {
        public string BindingAddress { get { return "0.0.0.0"; } }
    }

    public class OnHttpRequestArgs : EventArgs
    {
        internal OnHttpRequestArgs(string method, string path)
        {
            Request = new HttpServerRequest { Path = path, Header = new HttpServerHeader { RequestType = method } };
            Response = new HttpServerResponse();
        }

        public HttpServerRequest Request { get; private set; }
        public HttpServerResponse Response { get; private set; }
    }

    public class HttpServerRequest
    {
        public string Path { get; internal set; }
        public HttpServerHeader Header { get; internal set; }
    }

    public class HttpServerHeader
    {
        public string RequestType { get; internal set; }
    }

    public class HttpServerResponse
    {
        public CrestronIO.Stream ContentStream { get; set; }
    }
}
