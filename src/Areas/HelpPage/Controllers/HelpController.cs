/*
 * Serves the Help pages from the API descriptions that Web API's explorer builds from the global
 * configuration. Index lists every description, and Api finds one by its friendly id, ignoring
 * case, and passes along the samples that HelpPageConfigurationExtensions keeps in the
 * configuration's properties.
 */
using System;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Mvc;

namespace AMESRestful.Areas.HelpPage.Controllers
{
    // The Help pages: every API that Web API describes, and one API's page with the registered samples
    public class HelpController : Controller
    {
        public ActionResult Index()
        {
            return View(GlobalConfiguration.Configuration.Services.GetApiExplorer().ApiDescriptions);
        }

        public ActionResult Api(string apiId)
        {
            ApiDescription api = GlobalConfiguration.Configuration.Services.GetApiExplorer().ApiDescriptions
                .FirstOrDefault(d => string.Equals(d.GetFriendlyId(), apiId, StringComparison.OrdinalIgnoreCase));
            // An id that matches no description answers 404, which the Help test expects for an
            // unknown id.
            if (api == null)
            {
                return HttpNotFound();
            }
            // Samples are keyed by media type string, and the one dictionary is shared by every
            // API's page.
            ViewData["Samples"] = GlobalConfiguration.Configuration.GetHelpPageSamples();
            return View(api);
        }
    }
}
