// Stand-in for the vendor's web services, which are outside servers: it listens on this machine
// at the addresses the client's settings name (WClientSvc.exe.config) and answers
//   /license      the licence server: refuses every request (no authorization is ever issued);
//   /versioncheck the version check: the versions in its data file (versioncheck.xml beside it,
//                 or the file named on its command line), read at each request;
//   /errorlookup  the error lookup: RESULTURL=<an address built from the posted errors>.
// Usage: mono VendorServices.exe [versioncheck.xml]; runs until Enter or Ctrl+C.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

public static class Program
{
    private const string Prefix = "http://127.0.0.1:12905/";

    public static void Main(string[] args)
    {
        string dataFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "versioncheck.xml");
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(Prefix);
        listener.Start();
        Console.WriteLine("VendorServices listening at " + Prefix + " (version data: " + dataFile + ")");
        listener.BeginGetContext(Answer, new object[] { listener, dataFile });
        Console.ReadLine();
        listener.Stop();
    }

    private static void Answer(IAsyncResult ar)
    {
        object[] state = (object[])ar.AsyncState;
        HttpListener listener = (HttpListener)state[0];
        HttpListenerContext context;
        try
        {
            context = listener.EndGetContext(ar);
        }
        catch (Exception)
        {
            return;
        }
        listener.BeginGetContext(Answer, state);
        string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
        string path = context.Request.Url.AbsolutePath.TrimEnd('/');
        string answer;
        switch (path)
        {
            case "/license":
                answer = Refusal();
                context.Response.ContentType = "text/xml";
                break;
            case "/versioncheck":
                answer = File.ReadAllText((string)state[1]);
                context.Response.ContentType = "text/xml";
                break;
            case "/errorlookup":
                NameValueCollection form = HttpUtility.ParseQueryString(body);
                answer = "RESULTURL=" + Prefix + "errors/" + Uri.EscapeDataString(form["errors"] ?? string.Empty) + "\r\n";
                break;
            default:
                context.Response.StatusCode = 404;
                answer = "Not found";
                break;
        }
        Console.WriteLine(context.Request.HttpMethod + " " + path + " -> " + context.Response.StatusCode);
        byte[] data = Encoding.UTF8.GetBytes(answer);
        context.Response.ContentLength64 = data.Length;
        context.Response.OutputStream.Write(data, 0, data.Length);
        context.Response.Close();
    }

    /// <summary>A licence answer that grants nothing: an unsigned authorization with s00 false.</summary>
    private static string Refusal()
    {
        string authorization = "<cla0><s00>false</s00><fr0>This licence server refuses every key.</fr0></cla0>";
        return "<?xml version=\"1.0\"?><clap01><authorizationXml>" + System.Security.SecurityElement.Escape(authorization) + "</authorizationXml><signature /></clap01>";
    }
}
