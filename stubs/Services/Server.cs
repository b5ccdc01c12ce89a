// Stand-in for the outside services the app calls (sign-in, the music service, the Zune catalog):
// one HttpListener on 127.0.0.1 answering from the data files, read again on every request.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Script.Serialization;

namespace FensalixServices
{
    public partial class Server : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly string _data;

        Server(int port, string dataDir)
        {
            _data = dataDir;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        /// <summary>Starts serving on 127.0.0.1:port from dataDir; Dispose stops it.</summary>
        public static Server Start(int port, string dataDir)
        {
            var server = new Server(port, dataDir);
            server._listener.Start();
            Task.Run(server.LoopAsync);
            return server;
        }

        public static void Main(string[] args)
        {
            int port = 8642;
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                if (args[i] == "--data") data = args[i + 1];
            }
            Start(port, data);
            Console.WriteLine("listening on http://127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        async Task LoopAsync()
        {
            while (true)
            {
                HttpListenerContext c;
                try { c = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                Task.Run(() => Handle(c));
            }
        }

        void Handle(HttpListenerContext c)
        {
            var path = c.Request.Url.AbsolutePath;
            try
            {
                if (path == "/accounts/ClientLogin") ClientLogin(c);
                else if (path == "/accounts/Captcha") Captcha(c);
                else if (path == "/music/listen") Listen(c);
                else if (path == "/music/services/loadalltracks") LoadAllTracks(c);
                else if (path == "/music/services/loadplaylist") LoadPlaylist(c);
                else if (path == "/music/services/getstatus") GetStatus(c);
                else if (path == "/music/play") Play(c);
                else if (path.StartsWith("/stream/")) Stream(c, path.Substring(8));
                else if (path.StartsWith("/art/")) Art(c, path.Substring(5));
                else if (path == "/v3.2/en-US/music/artist") ZuneSearch(c);
                else if (path.StartsWith("/v3.2/en-US/image/")) ZuneImage(c, path.Substring(18));
                else Text(c, 404, "Not found");
            }
            catch (Exception e)
            {
                try { Text(c, 500, e.Message); } catch (Exception) { }
            }
        }

        T Load<T>(string name)
        {
            return new JavaScriptSerializer().Deserialize<T>(File.ReadAllText(Path.Combine(_data, name)));
        }

        static Dictionary<string, string> Form(HttpListenerRequest req)
        {
            string body;
            using (var reader = new StreamReader(req.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            var form = HttpUtility.ParseQueryString(body);
            return form.AllKeys.Where(k => k != null).ToDictionary(k => k, k => form[k]);
        }

        static string Get(Dictionary<string, string> form, string key)
        {
            string value;
            return form.TryGetValue(key, out value) ? value : null;
        }

        static void Send(HttpListenerContext c, int status, string type, byte[] body)
        {
            c.Response.StatusCode = status;
            c.Response.ContentType = type;
            c.Response.ContentLength64 = body.Length;
            c.Response.OutputStream.Write(body, 0, body.Length);
            c.Response.Close();
        }

        static void Text(HttpListenerContext c, int status, string text)
        {
            Send(c, status, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text));
        }

        static void Json(HttpListenerContext c, object value)
        {
            Send(c, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(value)));
        }

        /// <summary>The blank placeholder for album art, artist art and captchas.</summary>
        static void Png(HttpListenerContext c, bool found)
        {
            if (!found)
            {
                Text(c, 404, "Not found");
                return;
            }
            using (var bitmap = new Bitmap(16, 16))
            using (var png = new MemoryStream())
            {
                // Captchas and artist images, like album art, come back as a blank 16x16
                // transparent PNG rather than real pictures; a real captcha image shows text for
                // the user to type.
                bitmap.Save(png, ImageFormat.Png);
                Send(c, 200, "image/png", png.ToArray());
            }
        }

        /// <summary>Silent 8 kHz 8-bit mono PCM of the given length.</summary>
        static byte[] Wav(int millis)
        {
            int samples = millis * 8;
            var wav = new MemoryStream();
            var w = new BinaryWriter(wav);
            w.Write(Encoding.ASCII.GetBytes("RIFF"));
            w.Write(36 + samples);
            w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16);
            w.Write((short)1);
            w.Write((short)1);
            w.Write(8000);
            w.Write(8000);
            w.Write((short)1);
            w.Write((short)8);
            w.Write(Encoding.ASCII.GetBytes("data"));
            w.Write(samples);
            w.Write(Enumerable.Repeat((byte)0x80, samples).ToArray());
            return wav.ToArray();
        }
    }
}
