// Stand-in for the vendor's server: command line, and the HTTP loop answering GET /Service.asmx/<method>.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace VendorServer;

static class Program
{
    const string Usage = "VendorServer.exe [port] [--data FILE] [--student LOGINID PASSWORD NAME EMAIL MOBILE]...\n" +
        "  [--device-enabled MAC true|false] [--max-screen-size INCHES] [--hdmi-vga true|false]";

    static int Main(string[] args)
    {
        int port = 8085, i = 0;
        if (args.Length > 0 && int.TryParse(args[0], out port)) i = 1; else port = 8085;
        string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vendor-data.xml");
        int d = Array.IndexOf(args, "--data");
        if (d >= 0 && d + 1 < args.Length) data = Path.GetFullPath(args[d + 1]);
        var db = new Store(data);
        try
        {
            for (; i < args.Length; i++)
            {
                string Next() => ++i < args.Length ? args[i] : throw new ArgumentException("missing value after " + args[i - 1]);
                switch (args[i])
                {
                    case "--data": Next(); break;
                    case "--student": db.PutStudent(Next(), Next(), Next(), Next(), Next()); Console.WriteLine("student " + args[i - 4] + " stored"); break;
                    case "--device-enabled": db.Device(Next(), null).SetAttributeValue("Enabled", bool.Parse(Next()) ? "true" : "false"); break;
                    case "--max-screen-size": db.Settings.SetAttributeValue("Max_Screen_Size", int.Parse(Next())); break;
                    case "--hdmi-vga": db.Settings.SetAttributeValue("HDMI_VGA_Enabled", bool.Parse(Next()) ? "true" : "false"); break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            db.Save();
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.Message + "\n" + Usage);
            return 2;
        }

        var methods = new Methods(db);
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("Vendor server stand-in on http://127.0.0.1:" + port + "/Service.asmx/, data in " + data);
        while (true)
        {
            HttpListenerContext ctx = listener.GetContext();
            try { Answer(ctx, methods); }
            catch (Exception ex) { Console.Error.WriteLine(ex); ctx.Response.Abort(); }
        }
    }

    static void Answer(HttpListenerContext ctx, Methods methods)
    {
        string raw = ctx.Request.RawUrl, name = "";
        int q = raw.IndexOf('?');
        string path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q)).TrimEnd('/');
        const string prefix = "/Service.asmx/";
        if (path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) name = path.Substring(prefix.Length);
        string body = "Not found\n";
        int code = 404;
        if (ctx.Request.HttpMethod == "GET" && methods.Map.TryGetValue(name, out var method))
        {
            // Form-style query (java.net.URLEncoder: '+' is a space), names in any case.
            var query = HttpUtility.ParseQueryString(q < 0 ? "" : raw.Substring(q + 1), Encoding.UTF8);
            lock (methods) body = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + new XElement(name + "Result", method(query));
            code = 200;
        }
        Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + code + " " + path);
        byte[] bytes = new UTF8Encoding(false).GetBytes(body);
        ctx.Response.StatusCode = code;
        ctx.Response.ContentType = code == 200 ? "text/xml; charset=utf-8" : "text/plain";
        ctx.Response.ContentLength64 = bytes.Length;
        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        ctx.Response.Close();
    }
}
