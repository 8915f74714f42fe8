// Stands in for the phone system's HTTP API, a host that is not rebuilt here. It listens on 127.0.0.1:7780,
// takes each POST whose body is the query string that SendHttpRequest sends, prints one line with its command
// and fields, and answers 200 with a plain-text body.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

class PhoneSystem
{
    static void Main()
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:7780/");
        listener.Start();
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            String body = new StreamReader(context.Request.InputStream).ReadToEnd();
            var fields = HttpUtility.ParseQueryString(body.TrimStart('?'));
            StringBuilder line = new StringBuilder("Command " + fields["Command"]);
            foreach (String key in fields.AllKeys)
                if (key != "Command")
                    line.Append("; " + key + ": " + fields[key]);
            Console.WriteLine(line);
            byte[] answer = Encoding.ASCII.GetBytes("OK " + fields["Command"]);
            context.Response.ContentType = "text/plain";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }
}
