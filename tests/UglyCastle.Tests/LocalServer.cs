using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Test web server on 127.0.0.1 at a free port, alive until disposed: it answers the paths in
/// Bodies with 200 and any other path with 404, and records every request.
/// </summary>
public sealed class LocalServer : IDisposable
{
    private readonly HttpListener m_listener = new HttpListener();

    public readonly ConcurrentDictionary<string, string> Bodies = new ConcurrentDictionary<string, string>();
    public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
    public readonly string Url;

    public LocalServer()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        m_listener.Prefixes.Add(Url);
        m_listener.Start();
        Task.Run(Serve);
    }

    private void Serve()
    {
        while (m_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = m_listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            string path = context.Request.Url.AbsolutePath;
            Requests.Enqueue(path);
            string body;
            bool found = Bodies.TryGetValue(path, out body);
            byte[] bytes = Encoding.UTF8.GetBytes(found ? body : "404 Not Found");
            context.Response.StatusCode = found ? 200 : 404;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    public int Hits(string path)
    {
        return Requests.Count(r => r == path);
    }

    public void Dispose()
    {
        m_listener.Close();
    }

    /// <summary>
    /// Runs frames, at least one, until done or until the given seconds of real time have passed,
    /// so coroutines waiting on downloads can resume.
    /// </summary>
    public static void FramesUntil(Func<bool> done, double seconds = 5)
    {
        Stopwatch watch = Stopwatch.StartNew();
        do
        {
            EngineLoop.Frame();
            Thread.Sleep(5);
        }
        while (!done() && watch.Elapsed.TotalSeconds < seconds);
    }
}
