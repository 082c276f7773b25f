// Stand-in for the clinic-agent web API, which can't be had here: HTTP on loopback, started with
// the clinic's credentials, its provider codes and the current agent version. It answers the
// agent's posts as the API does, keeps them in order and prints each as one line, and serves the
// updater stand-in as the download of GaltaNorUpdater.exe.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace com.selmelin.stubs
{
    public class ClinicApi : IDisposable
    {
        public class Post
        {
            public string Path;
            public string Method;
            public NameValueCollection Fields;
        }

        readonly HttpListener listener = new HttpListener();
        readonly string basePath, credentials, providers;
        readonly Version current;
        readonly List<Post> posts = new List<Post>();

        public static void Main(string[] args)
        {
            // URL credentials providers version
            new ClinicApi(args[0], args[1], args[2], args[3]).Start();
            Console.WriteLine("Clinic-agent API stand-in at " + args[0] + ", providers " + args[2] + ", current agent version " + args[3]);
            Thread.Sleep(Timeout.Infinite);
        }

        public ClinicApi(string url, string credentials, string providers, string version)
        {
            listener.Prefixes.Add(url.TrimEnd('/') + "/");
            basePath = new Uri(url).AbsolutePath.TrimEnd('/') + "/";
            this.credentials = credentials;
            this.providers = providers;
            current = new Version(version);
        }

        /// <summary>
        /// The posts kept so far, oldest first.
        /// </summary>
        public List<Post> Posts
        {
            get { lock (posts) return posts.ToList(); }
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext c = listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => Answer(c));
                    }
                }
                catch (Exception)
                {
                    // The listener was closed.
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        void Answer(HttpListenerContext c)
        {
            string path = c.Request.Url.AbsolutePath;
            // agent/{ClinicID}/{version}/{method} or download/{ClinicID}/GaltaNorUpdaterExe
            string[] parts = path.StartsWith(basePath) ? path.Substring(basePath.Length).Split('/') : new string[0];
            byte[] body = null;
            if (c.Request.HttpMethod == "GET" && parts.Length == 3 && parts[0] == "download" && parts[2] == "GaltaNorUpdaterExe")
            {
                Stream exe = typeof(ClinicApi).Assembly.GetManifestResourceStream(typeof(ClinicApi).Assembly.GetManifestResourceNames().Single(n => n.EndsWith("GaltaNorUpdater.exe")));
                body = new BinaryReader(exe).ReadBytes((int)exe.Length);
                Console.WriteLine("download " + path);
            }
            else if (c.Request.HttpMethod == "POST" && parts.Length == 4 && parts[0] == "agent")
            {
                NameValueCollection fields = HttpUtility.ParseQueryString(new StreamReader(c.Request.InputStream).ReadToEnd());
                string answer = null;
                if (fields["credentials"] != credentials)
                    c.Response.StatusCode = 403;
                else if (new Version(parts[2]) < current)
                    answer = "{\"Exception\":{\"FromVersion\":\"" + parts[2] + "\",\"ToVersion\":\"" + current + "\"}}";
                else if (parts[3] == "providerlist")
                    answer = "{\"response\":\"" + providers + "\"}";
                else
                {
                    lock (posts)
                        posts.Add(new Post { Path = path, Method = parts[3], Fields = fields });
                    Console.WriteLine(parts[3] + " " + path + " " + string.Join(" ", fields.AllKeys.Select(k => k + "=" + fields[k])));
                    answer = "{\"response\":\"ok\"}";
                }
                if (answer != null)
                    body = Encoding.UTF8.GetBytes(answer);
            }
            else
                c.Response.StatusCode = 404;
            if (body != null)
                c.Response.OutputStream.Write(body, 0, body.Length);
            c.Response.Close();
        }
    }
}
