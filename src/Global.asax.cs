/*
 * Starts the site and registers MVC areas such as the Help pages. It maps the Web API route under
 * api/ and the MVC route whose default page is MESInfo_View's Index. It also starts one thread
 * that runs TagValues.fnQueSend for the life of the process.
 */
using System.Threading;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using AMESRestful.Models;

namespace AMESRestful
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();
            GlobalConfiguration.Configure(config => config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }));
            RouteTable.Routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "MESInfo_View", action = "Index", id = UrlParameter.Optional });
            // IsBackground lets the process end even though fnQueSend never returns.
            new Thread(TagValues.fnQueSend) { IsBackground = true }.Start();
        }
    }
}
