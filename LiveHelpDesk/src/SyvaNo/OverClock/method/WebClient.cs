/*
 * Base class for helpers that talk to a local web server and convert JSON. Connection_WebServer
 * posts an empty form body to localhost on iPortNumber at sAbsolutePath plus a query. It leaves
 * the HTML-decoded reply in sResponseData and the outcome in sWebException. Those fields are
 * instance state overwritten by each call, so a caller reads them right after the call and before
 * the next one. The two static generic helpers turn objects into JSON and back with
 * DataContractJsonSerializer and keep no state.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;

namespace SyvaNo.OverClock.method
{
    public class WebClient
    {
        /// <summary>
        /// Port of the local server; it stays 0 until a caller sets it, so it must be set before
        /// Connection_WebServer is called.
        /// </summary>
        public int iPortNumber { get; set; }

        public string sAbsolutePath { get; protected set; }
        protected string sRequestData = "";
        protected string sResponseData = "";
        /// <summary>
        /// Holds "OK" after a completed request, a WebExceptionStatus name after a failed one, or
        /// empty when no call has finished or the status has no case below.
        /// </summary>
        protected string sWebException = "";

        public WebClient()
        {
            sRequestData = "";
            sResponseData = "";
            sWebException = "";
            iPortNumber = 0;
        }

        /// <summary>
        /// Always returns true whether or not the request worked; success is told apart by
        /// sWebException being "OK".
        /// </summary>
        protected bool Connection_WebServer(string sQuery)
        {
            sRequestData = "";
            sResponseData = "";

            //組合 request data
            sRequestData = Uri.EscapeUriString(string.Format("http://localhost:{0}{1}{2}", iPortNumber.ToString(), sAbsolutePath, sQuery));
            sWebException = "";

            // Only WebException is caught; anything else, such as an invalid URI built from a bad
            // port or path, reaches the caller.
            try
            {
                // sRequestData was escaped with EscapeUriString, which encodes characters such as
                // spaces but keeps ?, & and =, so a query escaped beforehand would have its %
                // signs encoded again.
                System.Net.WebRequest request = System.Net.WebRequest.Create(sRequestData);
                
                // Timeout time 15 Sec
                request.Timeout = 15000;
                
                //設定 Method
                request.Method = "POST";

                //設定 Content(request body)
                String content = "";
                // The body is empty, so Content-Length is 0 and the server gets only the URL and
                // its query.
                byte[] data = System.Text.Encoding.UTF8.GetBytes(content);

                //設定 request header content type
                request.ContentType = "application/x-www-form-urlencoded";

                //設定 request data stream
                request.ContentLength = data.Length;
                // The request stream is written and closed before GetResponse, which sends the
                // request and waits for the reply.
                Stream requestStream = request.GetRequestStream();
                requestStream.Write(data, 0, data.Length);
                requestStream.Close();

                //read
                using System.Net.WebResponse response = request.GetResponse();
                // The same variable now holds the response stream; the using declarations dispose
                // the response and the reader at the end of the try block, after the explicit
                // Close calls.
                requestStream = response.GetResponseStream();
                using StreamReader reader = new StreamReader(requestStream);
                // responseResult is a JSON string
                string responseResult = reader.ReadToEnd();
                reader.Close();
                requestStream.Close();
                response.Close();

                //Response Data Decode
                sResponseData = WebUtility.HtmlDecode(responseResult);
                // HtmlDecode above turns entities such as &amp; back into characters before the
                // reply is stored.
                sWebException = "OK";
                responseResult = "";
            }
            catch (WebException e)
            {
                // Closing the error response, when there is one, releases its connection.
                e.Response?.Close();
                switch (e.Status)
                {
                    case WebExceptionStatus.CacheEntryNotFound:
                        sWebException = "CacheEntryNotFound";
                        break;


                    case WebExceptionStatus.ConnectFailure:
                        sWebException = "ConnectFailure";
                        break;


                    case WebExceptionStatus.ConnectionClosed:
                        sWebException = "ConnectionClosed";
                        break;


                    case WebExceptionStatus.KeepAliveFailure:
                        sWebException = "KeepAliveFailure";
                        break;


                    case WebExceptionStatus.MessageLengthLimitExceeded:
                        sWebException = "MessageLengthLimitExceeded";
                        break;


                    case WebExceptionStatus.NameResolutionFailure:
                        sWebException = "NameResolutionFailure";
                        break;


                    case WebExceptionStatus.Pending:
                        sWebException = "Pending";
                        break;


                    case WebExceptionStatus.PipelineFailure:
                        sWebException = "PipelineFailure";
                        break;


                    // ProtocolError covers replies that carry an HTTP error status such as 404.
                    case WebExceptionStatus.ProtocolError:
                        sWebException = "ProtocolError";
                        break;

                    case WebExceptionStatus.ProxyNameResolutionFailure:
                        sWebException = "ProxyNameResolutionFailure";
                        break;


                    case WebExceptionStatus.ReceiveFailure:
                        sWebException = "ReceiveFailure";
                        break;


                    case WebExceptionStatus.RequestCanceled:
                        sWebException = "RequestCanceled";
                        break;


                    case WebExceptionStatus.RequestProhibitedByCachePolicy:
                        sWebException = "RequestProhibitedByCachePolicy";
                        break;

                    case WebExceptionStatus.RequestProhibitedByProxy:
                        sWebException = "RequestProhibitedByProxy";
                        break;


                    case WebExceptionStatus.SecureChannelFailure:
                        sWebException = "SecureChannelFailure";
                        break;


                    case WebExceptionStatus.SendFailure:
                        sWebException = "SendFailure";
                        break;


                    case WebExceptionStatus.ServerProtocolViolation:
                        sWebException = "ServerProtocolViolation";
                        break;


                    case WebExceptionStatus.Success:
                        sWebException = "Success";
                        break;


                    case WebExceptionStatus.Timeout:
                        sWebException = "Timeout";
                        break;


                    case WebExceptionStatus.TrustFailure:
                        sWebException = "TrustFailure";
                        break;


                    case WebExceptionStatus.UnknownError:
                        sWebException = "UnknownError";
                        break;

                }

            }

            return (true);
        }


        //將 XX calss 序列化(變 json 格式)
        protected static string JsonSerializer<T>(T t)
        {
            // The written bytes are UTF-8 JSON; for a type without data contract attributes, its
            // public read/write properties become keys named exactly like the properties.
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            MemoryStream stream = new MemoryStream();
            ser.WriteObject(stream, t);
            string jsonString = Encoding.UTF8.GetString(stream.ToArray());
            stream.Close();
            return jsonString;
        }

        //將字串反序列化
        protected static T JsonDeserialize<T>(string jsonString)
        {
            // Keys are matched to property names case-sensitively, so for FAQ_Item the JSON must
            // use UniqueId, title and so on; malformed JSON makes ReadObject throw.
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            T obj = (T)ser.ReadObject(stream);
            return obj;
        }


        protected static void LogWriter()
        {

        }
    }
}
