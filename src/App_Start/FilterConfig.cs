/*
 * Adds a global filter that turns unhandled MVC action exceptions into the shared error view.
 */
using System.Web;
using System.Web.Mvc;

namespace OPS_SimpleExample_ASP.App_Start
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
