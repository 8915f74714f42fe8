/*
 * Runs once at application start and registers areas, then Web API routes, then global filters,
 * then MVC routes, so the api/ route is added before the MVC default route.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Http;

namespace OPS_SimpleExample_ASP
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();
            App_Start.WebApiConfig.Register(GlobalConfiguration.Configuration);
            App_Start.FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            App_Start.RouteConfig.RegisterRoutes(RouteTable.Routes);
        }
    }
}
