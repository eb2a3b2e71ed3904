using System.Web.Http;
using System.Web.Http.Description;

namespace AMESRestful.Areas.HelpPage
{
    /// <summary>
    /// Use this class to customize the Help Page.
    /// For example you can set a custom <see cref="System.Web.Http.Description.IDocumentationProvider"/> to supply the documentation
    /// or you can provide the samples for the requests/responses.
    /// </summary>
    public static class HelpPageConfig
    {
        /// <summary>
        /// Gives application/bson a fixed text sample, so the help page shows this text for that
        /// media type instead of building a binary sample.
        /// </summary>
        public static void Register(HttpConfiguration config)
        {
            // For binary encoding, change the media type from "application/json" to any of the preferred type
            // as "application/bson" for binary encoding
            config.SetSampleForMediaType(
                new TextSample("Binary JSON content. See http://bsonspec.org for details."),
                new System.Net.Http.Headers.MediaTypeHeaderValue("application/bson"));
        }
    }
}
