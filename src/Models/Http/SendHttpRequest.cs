/*
 * Posts a form-encoded body to the given URI and writes the reply text to the debug output. The
 * body string is ASCII-encoded as given, leading '?' included, so callers must URL-encode values
 * beforehand.
 */
using System;
using System.Web;
using System.Net;
using System.IO;
using System.Text;
using System.Diagnostics;

namespace OPS_SimpleExample_ASP.Models.Http
{
    public class SendHttpRequest
    {
        public void SendRequest(String uri, String queryString)
        {
            try
            {
                ASCIIEncoding encoding = new ASCIIEncoding();
                byte[] data = encoding.GetBytes(queryString);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = data.Length;

                using (Stream newStream = request.GetRequestStream())
                    newStream.Write(data, 0, data.Length);


                // Disposing the response and the reader releases the connection, and the body is
                // read only for debug output.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                    Debug.WriteLine(streamReader.ReadToEnd());
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                // The error is logged and then rethrown with its stack trace intact.
                throw;
            } 
        }
    }
}
