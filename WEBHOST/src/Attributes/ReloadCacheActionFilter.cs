/*
 * Web API action filter that reloads the shared SdlCache just before each action it decorates
 * runs.
 */
namespace WEBHOST.Attributes
{
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Web;
    using System.Web.Http.Controllers;
    using System.Web.Http.Filters;
    using System.Web.Http.Routing;
    using SBase;
    using SdlUtils;

    public class ReloadCacheActionFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            var request = (HttpRequestMessage)actionContext.ControllerContext.Request;
            // OPTIONS requests skip the reload, so they never trigger a cache refresh.
            if (request.Method != HttpMethod.Options)
            {
                SdlCache.Reload();
            }
        }
    }
}
