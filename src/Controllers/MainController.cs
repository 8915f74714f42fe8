/*
 * Index renders the page, while SendSMS and MakeCall each build a URL-encoded command string, post
 * it to the address in the PhoneSystemUrl app setting through SendHttpRequest, and then return the
 * same Index view. The remaining actions receive posted notifications. ReceiveCall and
 * OutGoingCallResponse answer with XML that speaks a greeting. Incoming SMS, delivery reports and
 * errors are each appended as one semicolon-separated line to a fixed text file on the C: drive.
 * Every append goes through WriteToFile, which takes a single static lock shared by all requests.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Configuration;
using System.Security;
using OPS_SimpleExample_ASP.Models.Http;
using System.IO;

namespace OPS_SimpleExample_ASP.Controllers
{
    public class MainController : Controller
    {
        SendHttpRequest sendHttpRequest;
        /// <summary>
        /// The lock is static because a new controller instance is created for each request, and
        /// only a shared lock can serialize appends across concurrent requests.
        /// </summary>
        static readonly object fileLock = new object();

        public ActionResult Index()
        {
            return View();
        }

        [HttpPost]
        public ActionResult SendSMS(string apiExtensionId, String sender, String recipient, String message,
                                 String deliveryReportURL)
        {
            sendHttpRequest = new SendHttpRequest();
            // Any exception from the request propagates out of the action, so the Index view is
            // returned only when the post succeeds.
            sendHttpRequest.SendRequest(WebConfigurationManager.AppSettings["PhoneSystemUrl"],
                                        "?Command=SendSms&ApiExtension=" + HttpUtility.UrlEncode(apiExtensionId) +
                                        "&Sender=" + HttpUtility.UrlEncode(sender) +
                                        "&Recipient=" + HttpUtility.UrlEncode(recipient) +
                                        "&Message=" + HttpUtility.UrlEncode(message) +
                                        "&DeliveryReportURL=" + HttpUtility.UrlEncode(deliveryReportURL));

            return View("Index");
        }

        [HttpPost]
        public ActionResult MakeCall(String apiExtensionId, String dialed, String callerId, String callerDisplayName,
                                 String url, String errorUrl)
        {
            sendHttpRequest = new SendHttpRequest();
            sendHttpRequest.SendRequest(WebConfigurationManager.AppSettings["PhoneSystemUrl"],
                                        "?Command=Call&Dialed=" + HttpUtility.UrlEncode(dialed) +
                                        "&ApiExtension=" + HttpUtility.UrlEncode(apiExtensionId) +
                                        "&CallerId=" + HttpUtility.UrlEncode(callerId) +
                                        "&CallerDisplayName=" + HttpUtility.UrlEncode(callerDisplayName) +
                                        "&Url=" + HttpUtility.UrlEncode(url) +
                                        "&ErrorUrl=" + HttpUtility.UrlEncode(errorUrl));
            return View("Index");
        }

        [HttpPost]
        public ActionResult ReceiveCall(string notificationName, string callLegID, string caller, string apiExtension)
        {
            // Escape replaces XML special characters in the caller value, so a caller such as A&B
            // becomes A&amp;B and the reply stays well-formed XML.
            var responseCall = Content("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Response><Speak>Hello " + SecurityElement.Escape(caller) + "!</Speak></Response>");
            responseCall.ContentType = "text/xml";
            return responseCall; 
        }

        [HttpPost]
        public void ReceiveSMS(string notificationName, string sender, string recipient, string iD,
                                string apiExtension, string message)
        { 
            // Each message becomes one line, for example
            // NotificationName:X;Sender:1;Recipient:2;ID:7;ApiExtension:100;Message:hi.
            string filepath = @"c:\IncomingMessages.txt";
            String content = "NotificationName:" + notificationName + ";Sender:" + sender + ";Recipient:" + recipient +
                             ";ID:" + iD + ";ApiExtension:" + apiExtension + ";Message:" + message + "\n";
            WriteToFile(filepath, content);    
        }

        [HttpPost]
        public ActionResult OutGoingCallResponse()
        {
            // DayOfWeek is taken from the server's local clock and prints as a name such as
            // Monday.
            var calleeCall = Content("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Response><Speak>Hello this is a test call on " + DateTime.Now.DayOfWeek +". </Speak></Response>");           
            calleeCall.ContentType = "text/xml";
            return calleeCall;
        }

        [HttpPost]
        public void HandleDeliveryReport(string notificationName, string delivered, string iD, string apiExtension)
        {
            // Delivery reports go to their own file, and because the action is void MVC sends back
            // an empty response.
            string filepath = @"c:\deliveryReport.txt";
            String content = "NotificationName:" + notificationName + ";Delivered:" + delivered + ";ID:" +
                             iD + ";ApiExtension:" + apiExtension + "\n";
            WriteToFile(filepath, content);    
        }
            
        [HttpPost]
        public void HandleError(string code, string message)
        {
            // The code and message are appended to the call-error log as one line per report.
            string filepath = @"c:\callErrors.txt";
            String content = "Code:" + code + ";Message:" + message + "\n";
            WriteToFile(filepath, content);    
        }

        /// <summary>
        /// Appends the content to the file at filepath and creates the file if it is missing. The
        /// lock lets only one request write at a time, and FileShare.Read still lets other
        /// processes read the file during the write.
        /// </summary>
        private void WriteToFile(string filepath, string content)
        {
            lock (fileLock)
            using (FileStream stream = new FileStream(filepath, FileMode.Append, FileAccess.Write, FileShare.Read))
            {
                using (StreamWriter writeStream = new StreamWriter(stream))
                {
                    writeStream.Write(content);
                    // Flush pushes the buffered text into the stream before it closes, and the
                    // using blocks would dispose both objects in any case.
                    writeStream.Flush();
                    writeStream.Close();
                }
                stream.Close();
            }
        }
    }
}
