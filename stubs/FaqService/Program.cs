// Stand-in for the maker's FAQ web service, which can't be had here: a small HttpListener server
// on 127.0.0.1 that asks for HTTP Basic credentials and answers LiveHelpDesk's get_faq_list query
// from a JSON data file.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace FaqService
{
    class Program
    {
        // FaqService PORT USER PASSWORD DATAFILE
        static void Main(string[] args)
        {
            string sCredentials = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(args[1] + ":" + args[2]));
            string sDataFile = args[3];

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerRequest request = context.Request;
                HttpListenerResponse response = context.Response;
                Console.WriteLine(request.HttpMethod + " " + request.RawUrl);

                string sReply = "";
                if (request.Headers["Authorization"] != sCredentials)
                {
                    response.StatusCode = 401;
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"FAQ\"");
                }
                else if (request.QueryString["dType"] == "get_faq_list")
                {
                    // Read at each request, so a changed data file is served without a restart.
                    JsonArray entries = JsonNode.Parse(File.ReadAllText(sDataFile)).AsArray();
                    sReply = new JsonArray(entries
                        .Where(entry => (string)entry["productName"] == request.QueryString["productName"]
                                     && (string)entry["lang"] == request.QueryString["lang"])
                        .Select(entry => entry.DeepClone())
                        .ToArray()).ToJsonString();
                    response.ContentType = "application/json; charset=utf-8";
                }
                else
                {
                    response.StatusCode = 404;
                }

                byte[] data = Encoding.UTF8.GetBytes(sReply);
                response.OutputStream.Write(data, 0, data.Length);
                response.Close();
            }
        }
    }
}
