// Stand-in for IIS, the host these controllers were written for: serves the Web API over HttpListener
// at the URL that App.config names (ListenUrl).
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Web.Http;

namespace TravelWeb
{
    public static class Program
    {
        public static void Main()
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            var server = new HttpMessageInvoker(new HttpServer(config));
            var url = ConfigurationManager.AppSettings["ListenUrl"];
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Console.WriteLine("Listening on " + url);
            while (true)
            {
                var context = listener.GetContext();
                // Only Content-Type is copied from the request headers, and only the status,
                // content type and body go back; IIS passes every header both ways and serves
                // requests concurrently.
                var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url)
                {
                    Content = new StreamContent(context.Request.InputStream)
                };
                if (context.Request.ContentType != null)
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", context.Request.ContentType);
                var response = server.SendAsync(request, CancellationToken.None).Result;
                context.Response.StatusCode = (int)response.StatusCode;
                if (response.Content != null)
                {
                    context.Response.ContentType = response.Content.Headers.ContentType?.ToString();
                    var body = response.Content.ReadAsByteArrayAsync().Result;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                context.Response.Close();
            }
        }
    }
}
