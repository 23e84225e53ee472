// Stand-in for Umbraco 4's /base: /base/{alias}/{method}/{arg}/.../{arg}.aspx calls the static method of
// the extension that config/restExtensions.config registers under that alias, if it permits the method.
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Xml;
using System.Xml.XPath;

namespace umbraco
{
    public class BaseDispatcher : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.BeginRequest += (sender, e) => Dispatch(application);
        }

        public void Dispose() { }

        static void Dispatch(HttpApplication application)
        {
            HttpContext context = application.Context;
            string path = context.Request.RawUrl.Split('?')[0];
            if (!path.StartsWith("/base/") || !path.EndsWith(".aspx"))
                return;
            string[] segments = path.Substring(6, path.Length - 11).Split('/').Select(HttpUtility.UrlDecode).ToArray();
            XmlDocument config = new XmlDocument();
            config.Load(context.Server.MapPath("~/config/restExtensions.config"));
            XmlElement extension = null;
            foreach (XmlElement candidate in config.SelectNodes("//ext"))
                if (candidate.GetAttribute("alias") == segments[0])
                    extension = candidate;
            bool permitted = extension != null && extension.SelectNodes("permission").Cast<XmlElement>()
                .Any(permission => permission.GetAttribute("method") == segments[1] && permission.GetAttribute("allowAll") == "true");
            if (permitted)
            {
                Type type = Type.GetType(extension.GetAttribute("type") + ", " + extension.GetAttribute("assembly").Split('/').Last(), true);
                MethodInfo method = type.GetMethod(segments[1]);
                object[] arguments = method.GetParameters().Select((parameter, i) => Convert.ChangeType(segments[i + 2], parameter.ParameterType)).ToArray();
                XPathNodeIterator result = (XPathNodeIterator)method.Invoke(null, arguments);
                context.Response.ContentType = "text/xml";
                if (result != null && result.MoveNext())
                    context.Response.Write(result.Current.OuterXml);
            }
            else
                context.Response.StatusCode = 403;
            application.CompleteRequest();
        }
    }
}
