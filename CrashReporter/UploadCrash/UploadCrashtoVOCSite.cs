using System;
using System.Configuration;
using System.Net;
using System.Text;
using System.Xml;
using System.IO;

// Description : Logic to package the crash information in the required format and upload it to the intuit crash site 

namespace Intuit.FenriVex.CrashReporter.UploadCrash
{
    // This Class is responsible for Connecting to Intuit Crash Reporting Servers.
    public class UploadCrashtoVOCSite
    {
        // The crash site address; the appSettings key CrashReportUrl can point it elsewhere.
        private static string CrashSiteUrl
        {
            get { return ConfigurationManager.AppSettings["CrashReportUrl"] ?? "https://sfloop.example/j/sfloop"; }
        }

        /// <summary>
        /// Returns the report id from the first request, or an empty string when either POST
        /// answers with a status other than OK or fails; failures are caught and print to the
        /// console.
        /// </summary>
        public string AddRecord(string fileName, string functionName, string lineNumber, string crashCode, string os, string build, string windowsBit, 
                                string filePath)
        {
            // Stays empty when the first response has no CustomerReportAddRs node; the second
            // upload is still sent with an empty reportid.
            string sbnErrorId = ""; 
            string productName = "MAYA";
            string productVersion = "1.0";
            string productDir = "QBWinClient";

            try
            {
                //  Prepare SBN Request to get the token to upload the crash dump(zip containing the crash information) to the Intuit VOC Site
                
                string uploadData = "<?xml version=\"1.0\"?><!DOCTYPE SBN PUBLIC '-//INTUIT//DTD QBN Platform QBNSF 1.0//EN' 'http://sfloop.example/dtds/qbnsfloop.dtd'>" +
                "<SBN> <SignonMsgsRq version=\"1\"> "+
                "<SignonUserRq trnUID=\"F29B33EC-C00D-4408-B432-B9ACD1CA502D\"><ClientDateTime>" + DateTime.Now + "</ClientDateTime>   " +
                "<UserLogin>anonymous00000000000</UserLogin> <UserPass>anonymous00000000000</UserPass> <ParentID>0</ParentID> " +
                "<Language>English</Language><AppID>Maya Error Report</AppID> <AppVer>1.0</AppVer> " +
                "</SignonUserRq> </SignonMsgsRq> <QBNSFMsgsRq version=\"1\"> <CustomerReportAddRq trnUID=\"2D5A8CE7-727D-444B-8046-670C17446CC7\">" +
                "<ReportInfo> <ReportType>Error</ReportType> <ReportTimestamp>" + DateTime.Now + "</ReportTimestamp> <ErrorCode>"+ crashCode +"</ErrorCode> </ReportInfo> " +
                "<ProductInfo> <ProductName>" + productName + "</ProductName><ProductVersion>" + productVersion + "</ProductVersion> <SubProductName>" + productDir + "</SubProductName>" +
                " <ProductRelease>R1</ProductRelease> <ProductDir>installfolder</ProductDir><ProductDataDir>installdir</ProductDataDir>" +
                " </ProductInfo> </CustomerReportAddRq> </QBNSFMsgsRq></SBN>";

                // Prepare to connect to vizer   
                ASCIIEncoding asciiCoding = new ASCIIEncoding();                
                // The request body is ASCII, so any non-ASCII character in crashCode or the
                // timestamp is sent as a question mark.
                byte[] headerBytes = asciiCoding.GetBytes(uploadData);
                Uri headerUri = new Uri(CrashSiteUrl);               

                HttpWebRequest requestHeader = (HttpWebRequest)WebRequest.Create(headerUri.ToString());
                requestHeader.Method = "POST";
                requestHeader.ContentType = "application/x-intuit-error-report";
                // ContentLength must equal the byte count written below, or the request fails.
                requestHeader.ContentLength = headerBytes.Length;
                Stream strm = requestHeader.GetRequestStream();
                strm.Write(headerBytes, 0, headerBytes.Length);
                strm.Close();

                // SBN Request to get the token
                using (HttpWebResponse headerResponse = (HttpWebResponse)requestHeader.GetResponse())
                {
                    // Only exactly OK counts as success; other 2xx codes return an empty string
                    // and skip the dump upload.
                    if (headerResponse.StatusCode != HttpStatusCode.OK)
                    {
                        // The message is formatted but never returned or logged.
                        string message = String.Format("POST failed. Received HTTP {0}", headerResponse.StatusCode);
                        return "";
                    }
                    else
                    {
                        StreamReader responseStrmRdr = new StreamReader(headerResponse.GetResponseStream());

                        XmlReaderSettings settings = new XmlReaderSettings();
                        // The response is parsed with DTD processing ignored and no resolver, so
                        // the DOCTYPE reference is never fetched.
                        settings.DtdProcessing = DtdProcessing.Ignore;
                        settings.XmlResolver = null;
                        XmlReader reader = XmlReader.Create(responseStrmRdr, settings);  
                        XmlDocument doc = new XmlDocument();

                        doc.Load(reader);
                        // The absolute path ignores the root it is called on and matches from the
                        // document start.
                        var node = doc.DocumentElement.SelectNodes("/SBN/QBNSFMsgsRs/CustomerReportAddRs");
                        

                        // Only the first matching node's ReportID is taken; the loop breaks after
                        // one.
                        foreach (XmlNode xnode in node)
                        {
                            // Throws if a CustomerReportAddRs node has no ReportID child; the
                            // catch below then returns an empty string.
                            sbnErrorId = xnode.SelectSingleNode("ReportID").InnerText;                            
                            break;
                        }                        
                    }
                }
                
                // Uploading the Crash Dump
                FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                // The whole zip is read into memory, so its size must fit in an int-length array.
                byte[] zipBytes = new Byte[fs.Length];
               
     
                // Assumes a single Read fills the buffer; the return count is not checked.
                fs.Read(zipBytes, 0, (int)fs.Length); //zip input ;                  
                fs.Close(); 
                

                // Prepare to connect to vizer                 
                Uri dumpUri = new Uri(CrashSiteUrl + "?reportid=" + sbnErrorId);
                // The dump goes to the same endpoint, tied to the first request by the reportid
                // query value.
                HttpWebRequest dumpRequest = (HttpWebRequest)WebRequest.Create(dumpUri.ToString());
                
				//  Some more values
               dumpRequest.ContentType = "application/x-intuit-error-report";
               dumpRequest.ContentLength = zipBytes.Length;
               dumpRequest.Method = "POST";
               // 45000 ms, or 45 seconds, applies to the dump POST only; the first request keeps
               // the default timeout.
               dumpRequest.Timeout = 45000;

                Stream dumpStream = dumpRequest.GetRequestStream();
                dumpStream.Write(zipBytes, 0, zipBytes.Length);
                dumpStream.Close();

                // SBN Request to update the crashdump               
                using (HttpWebResponse response = (HttpWebResponse)dumpRequest.GetResponse())
                {
                    // A non-OK status here returns an empty string, which the caller reads as a
                    // failed upload and keeps the zip.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        string message = String.Format("POST failed. Received HTTP {0}", response.StatusCode);
                        return "";
                    }
                }                
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: {0}", ex.Message);
                // A failed request or dump upload is a failed upload, whatever id was obtained.
                return "";
            }
            return sbnErrorId;
        }
        
    }
}
