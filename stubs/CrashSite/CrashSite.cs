// Stands in for the crash-report site the crash reporter uploads to (UploadCrashtoVOCSite, whose
// address is the appSettings key CrashReportUrl). A small working server on this machine:
// - a POST without "reportid" in the query is the SBN report request (SBN/QBNSFMsgsRq/
//   CustomerReportAddRq): it is given a new ReportID, answered in
//   SBN/QBNSFMsgsRs/CustomerReportAddRs/ReportID, and kept as <store>/<id>.xml;
// - a POST with "?reportid=<id>" of a report it gave out brings that report's zip, kept as
//   <store>/<id>.zip;
// - anything else is answered 400 Bad Request.
// Run: CrashSite.exe <listen prefix, e.g. http://localhost:8090/> <store folder>; Enter stops it.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace CrashSite
{
    public class CrashSiteServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string storeFolder;
        private int lastReportId;

        public CrashSiteServer(string prefix, string storeFolder)
        {
            this.storeFolder = storeFolder;
            Directory.CreateDirectory(storeFolder);
            // Report ids go on from the reports already stored (1.xml, 2.xml, ...).
            lastReportId = Directory.GetFiles(storeFolder, "*.xml").Length;
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            using (new CrashSiteServer(args[0], args[1]))
            {
                Console.WriteLine("Crash site on " + args[0] + ", reports in " + args[1]);
                Console.ReadLine();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }

                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Crash site: " + ex.Message);
                    context.Response.StatusCode = 400;
                }
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }

            string reportId = request.QueryString["reportid"];
            if (request.HttpMethod != "POST")
            {
                context.Response.StatusCode = 400;
            }
            else if (reportId == null)
            {
                // The report request: it must be an SBN CustomerReportAddRq.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                var doc = new XmlDocument();
                using (XmlReader reader = XmlReader.Create(new MemoryStream(body), settings))
                {
                    doc.Load(reader);
                }
                if (doc.SelectSingleNode("/SBN/QBNSFMsgsRq/CustomerReportAddRq") == null)
                {
                    context.Response.StatusCode = 400;
                    return;
                }

                string id = Interlocked.Increment(ref lastReportId).ToString();
                File.WriteAllBytes(Path.Combine(storeFolder, id + ".xml"), body);
                byte[] answer = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><SBN><QBNSFMsgsRs version=\"1\"><CustomerReportAddRs>"
                    + "<ReportID>" + id + "</ReportID></CustomerReportAddRs></QBNSFMsgsRs></SBN>");
                context.Response.ContentType = "text/xml";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
            }
            else if (File.Exists(Path.Combine(storeFolder, Path.GetFileName(reportId) + ".xml")))
            {
                File.WriteAllBytes(Path.Combine(storeFolder, Path.GetFileName(reportId) + ".zip"), body);
            }
            else
            {
                context.Response.StatusCode = 400;
            }
        }
    }
}
