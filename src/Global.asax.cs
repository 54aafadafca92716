/*
 * Registers a single route at startup that maps paths to controller, action and an optional id,
 * with the AutoVille controller's Index action as the default.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace AutoVille
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "AutoVille", action = "Index", id = UrlParameter.Optional });
        }
    }
}
