// Stand-in for the Zune catalog: artist search (Atom with the image id) and artist images, from
// data/zune.json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace FensalixServices
{
    public class ZuneArtist
    {
        public string Name { get; set; }
        public string Image { get; set; }
    }

    public partial class Server
    {
        void ZuneSearch(HttpListenerContext c)
        {
            XNamespace atom = "http://www.w3.org/2005/Atom";
            XNamespace zune = "http://schemas.zune.net/catalog/music/2007/10";
            var q = c.Request.QueryString["q"] ?? "";
            var feed = new XElement(atom + "feed",
                new XElement(atom + "title", q),
                Load<List<ZuneArtist>>("zune.json")
                    .Where(a => string.Equals(a.Name, q, StringComparison.OrdinalIgnoreCase))
                    .Select(a => new XElement(atom + "entry",
                        new XElement(atom + "title", a.Name),
                        new XElement(zune + "image", new XElement(zune + "id", "urn:uuid:" + a.Image)))));
            Send(c, 200, "application/atom+xml", Encoding.UTF8.GetBytes(feed.ToString()));
        }

        void ZuneImage(HttpListenerContext c, string id)
        {
            Png(c, Load<List<ZuneArtist>>("zune.json").Any(a => a.Image == id));
        }
    }
}
