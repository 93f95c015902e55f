// Stand-in for FXServer's HTTP endpoint: http://127.0.0.1:30120/<resource>/<path> goes to that resource's SetHttpHandler.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace FivemHost
{
    /// <summary>
    /// Listens on the loopback address only and runs each request on its own task, which reads the
    /// body and headers and sends an "http" message to the dispatch callback, naming the resource
    /// after the first path segment. It then writes back the status, headers and body the callback
    /// completes with, or a 500 if that takes more than thirty seconds.
    /// </summary>
    internal sealed class HttpGateway : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly Action<JsonObject, TaskCompletionSource<JsonObject>> _dispatch;

        public HttpGateway(int port, Action<JsonObject, TaskCompletionSource<JsonObject>> dispatch)
        {
            _dispatch = dispatch;
            Port = port;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public int Port { get; }

        public void Start()
        {
            _listener.Start();
            _ = Task.Run(AcceptLoop);
        }

        private async Task AcceptLoop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch
                {
                    return;
                }

                _ = Task.Run(() => Serve(context));
            }
        }

        /// <summary>Passes the request to the server machine (on the frame thread) and writes what the resource answers.</summary>
        private async Task Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var path = request.RawUrl ?? "/";
                var parts = path.TrimStart('/').Split('/', 2);
                string body;
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                {
                    body = await reader.ReadToEndAsync();
                }

                var headers = new JsonObject();
                foreach (string? key in request.Headers.AllKeys)
                {
                    if (key != null)
                    {
                        headers[key] = request.Headers[key];
                    }
                }

                var message = new JsonObject
                {
                    ["op"] = "http",
                    ["resource"] = parts[0],
                    ["path"] = "/" + (parts.Length > 1 ? parts[1] : ""),
                    ["method"] = request.HttpMethod,
                    ["address"] = request.RemoteEndPoint.ToString(),
                    ["headers"] = headers,
                    ["body"] = body
                };
                var answer = new TaskCompletionSource<JsonObject>(TaskCreationOptions.RunContinuationsAsynchronously);
                _dispatch(message, answer);
                var finished = await Task.WhenAny(answer.Task, Task.Delay(TimeSpan.FromSeconds(30)));
                var result = finished == answer.Task ? answer.Task.Result : new JsonObject { ["status"] = 500, ["body"] = "no response from the resource" };
                response.StatusCode = (int?)result["status"] ?? 200;
                if (result["headers"] is JsonObject answerHeaders)
                {
                    foreach (var header in answerHeaders)
                    {
                        response.Headers[header.Key] = header.Value?.ToString();
                    }
                }

                var bytes = Encoding.UTF8.GetBytes((string?)result["body"] ?? "");
                response.ContentLength64 = bytes.Length;
                await response.OutputStream.WriteAsync(bytes);
            }
            catch (Exception)
            {
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        public void Dispose()
        {
            try
            {
                _listener.Stop();
                _listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
