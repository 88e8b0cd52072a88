/*
 * Refreshes a locally cached FAQ list at most once per calendar day. Main reads the last_scan date
 * from FAQList.xml in the info folder, and queries the server with the five command-line arguments
 * only when that file is missing or dated before today. The JSON reply is deserialized into
 * FAQ_Item objects and numbered into pages of ten. It is then written as XML that is built in the
 * program's own folder, copied into the info folder, and removed. Program derives from the SyvaNo
 * WebClient base class to reach its protected static JsonDeserialize helper, while the HTTP call
 * goes through the nested MyWebClient.
 */
using SyvaNo.OverClock.method;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;

namespace LiveHelpDesk
{
    class Program : SyvaNo.OverClock.method.WebClient
    {
        static void Main(string[] args)
        {
            // Any argument count other than exactly five prints the usage text and does nothing
            // else.
            if (args.Length == 5)
            {
                bool bNeedUpdate = false;
                string sBaseDir = AppDomain.CurrentDomain.BaseDirectory;
                // The info folder sits on the system drive root, e.g. "C:\" +
                // "PELRAVEL\LiveUpdate\DL_INFO\".
                string sInfoDir = Path.GetPathRoot(Environment.SystemDirectory) + "PELRAVEL\\LiveUpdate\\DL_INFO\\";
                DateTime dtNow = DateTime.Now;

                if (File.Exists(sInfoDir + "FAQList.xml"))
                {
                    try
                    {
                        XmlDocument oldDoc = new XmlDocument();
                        oldDoc.XmlResolver = null;
                        oldDoc.Load(sInfoDir + "FAQList.xml");
                        // A cache file without a root/date element ends the run without
                        // refreshing, so such a file is left as it is.
                        XmlNode dateNode = oldDoc.SelectSingleNode("root/date");
                        if (dateNode == null)
                        {
                            return;
                        }

                        string sLastScan = ((XmlElement)dateNode).GetAttribute("last_scan");
                        // Formatting today as yyyy/MM/dd and parsing it back drops the time of
                        // day, so the check is by date only: a file scanned earlier today is kept,
                        // and one from yesterday is stale.
                        if (DateTime.Parse(dtNow.ToString("yyyy/MM/dd")) > DateTime.Parse(sLastScan))
                        {
                            bNeedUpdate = true;
                            // The stale file is deleted before the download, so if the request or
                            // parsing below fails, no cache is left and the next run tries again;
                            // it also lets the later File.Copy, which does not overwrite, write
                            // its new copy.
                            Delete_ExistFile(sInfoDir + "FAQList.xml");
                        }
                    }
                    catch (Exception ex)
                    {
                        // An unreadable file or an unparsable date stops the run and leaves the
                        // old file in place.
                        Console.WriteLine(" error: " + ex.Message);
                        return;
                    }
                }
                else
                {
                    bNeedUpdate = true;
                }

                if (!bNeedUpdate)
                {
                    return;
                }

                string sUrl = args[0];
                string sUserName = args[1];
                string sPassword = args[2];
                string sProductName = Uri.EscapeDataString(args[3]);
                string sLanguage = args[4];

                // sUrl is extended with '&', so it must already carry a query string; only the
                // product name is URL-escaped, and the language is inserted as given.
                string sQueryUrl = sUrl + "&dType=get_faq_list&productName=" + sProductName
                    + "&productLine=mb&lang=" + sLanguage + "&page=none";
                string sResponse = "";

                try
                {
                    // This sets the allowed TLS versions for every later request in the process,
                    // not just for this client.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    MyWebClient client = new MyWebClient();
                    client.Credentials = new NetworkCredential(sUserName, sPassword);
                    client.Timeout = 5000;
                    sResponse = client.DownloadString(sQueryUrl);
                }
                catch (WebException ex)
                {
                    // Only WebException is handled here; the response stays empty and the run ends
                    // at the next check.
                    Console.WriteLine(ex.Status.ToString());
                }

                if (string.IsNullOrEmpty(sResponse))
                {
                    return;
                }

                List<FAQ_Item> faqList = new List<FAQ_Item>();
                try
                {
                    // A parse failure is swallowed and leaves the empty list, which ends the run
                    // below.
                    faqList = JsonDeserialize<List<FAQ_Item>>(sResponse);
                    for (int i = 0; i < faqList.Count; i++)
                    {
                        // Items are numbered in groups of ten from 1: with 23 items, indexes 0–9
                        // get page 1, 10–19 get page 2 and 20–22 get page 3.
                        faqList[i].page = i / 10 + 1;
                    }
                }
                catch (Exception)
                {
                }

                // Ceiling of Count / 10: 23 items give 23 / 10 + 1 = 3 pages, while 20 items give
                // exactly 2.
                int iPageCount = (faqList.Count % 10 == 0) ? faqList.Count / 10 : faqList.Count / 10 + 1;
                if (faqList.Count == 0)
                {
                    return;
                }

                XmlDocument doc = new XmlDocument();
                XmlDeclaration declaration = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                doc.InsertBefore(declaration, doc.DocumentElement);
                XmlElement root = doc.CreateElement("root");
                doc.AppendChild(root);

                // The date written here is what the next run compares against today.
                XmlElement dateElement = doc.CreateElement("date");
                dateElement.SetAttribute("last_scan", dtNow.ToString("yyyy/MM/dd"));
                root.AppendChild(dateElement);

                for (int iPage = 1; iPage <= iPageCount; iPage++)
                {
                    XmlElement pageElement = doc.CreateElement("PageNum");
                    pageElement.SetAttribute("PageID", iPage.ToString());
                    root.AppendChild(pageElement);

                    // Each page pass scans the whole list and keeps the items with that page
                    // number, so FAQ order inside a page follows the server's order.
                    foreach (FAQ_Item item in faqList)
                    {
                        if (item.page != iPage)
                        {
                            continue;
                        }

                        XmlElement faqElement = doc.CreateElement("FAQ");
                        // JSON fields that are absent leave properties null, and those are written
                        // as empty attributes.
                        faqElement.SetAttribute("UniqueId", item.UniqueId ?? "");
                        faqElement.SetAttribute("title", item.title ?? "");
                        faqElement.SetAttribute("publishdate", item.publishdate ?? "");
                        faqElement.SetAttribute("text", item.text ?? "");
                        faqElement.SetAttribute("url", item.url ?? "");
                        faqElement.SetAttribute("type", item.type ?? "");
                        faqElement.SetAttribute("productFaqUrl", item.productFaqUrl ?? "");
                        pageElement.AppendChild(faqElement);
                    }
                }

                // The XML is built in the program folder and copied into the info folder only if
                // that folder already exists; otherwise nothing is cached, and the temporary file
                // is still deleted.
                doc.Save(sBaseDir + "FAQList.xml");
                if (Directory.Exists(sInfoDir))
                {
                    File.Copy(sBaseDir + "FAQList.xml", sInfoDir + "FAQList.xml");
                }
                Delete_ExistFile(sBaseDir + "FAQList.xml");
            }
            else
            {
                ShowHelp();
            }
        }

        private static void ShowHelp()
        {
            Console.WriteLine("LiveHelpDesk.exe [option1] [option2] [option3] [option4] [option5]");
            Console.WriteLine("\t[option1] : url");
            Console.WriteLine("\t[option2] : username");
            Console.WriteLine("\t[option3] : password");
            Console.WriteLine("\t[option4] : motherboard product name, need filter \"(MS-XXXX)\"");
            Console.WriteLine("\t[option5] : language output format, support \"www\", \"tw\", \"cn\", \n\t\t    default:\"www\"");
        }

        /// <summary>
        /// Deletes the file if present, first clearing a read-only flag because File.Delete refuses
        /// read-only files; setting Normal clears every other attribute as well.
        /// </summary>
        private static void Delete_ExistFile(string sPath)
        {
            if (File.Exists(sPath))
            {
                System.IO.FileAttributes attributes = File.GetAttributes(sPath);
                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    File.SetAttributes(sPath, System.IO.FileAttributes.Normal);
                }

                File.Delete(sPath);
            }
        }

        /// <summary>
        /// Fully qualified because Program's base class is also named WebClient; this subclass adds
        /// a per-request timeout in milliseconds that DownloadString does not otherwise offer.
        /// </summary>
        public class MyWebClient : System.Net.WebClient
        {
            public int Timeout { get; set; }

            protected override WebRequest GetWebRequest(Uri uri)
            {
                WebRequest w = base.GetWebRequest(uri);
                // Applied to each request as it is created, so Timeout must be set before the
                // download call, as Main does with 5000 ms.
                w.Timeout = Timeout;
                return w;
            }
        }
    }
}
