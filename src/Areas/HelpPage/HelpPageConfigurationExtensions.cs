using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Web.Http;

namespace AMESRestful.Areas.HelpPage
{
    public static class HelpPageConfigurationExtensions
    {
        // Keeps the sample for the media type in the configuration, for every API's Help page
        public static void SetSampleForMediaType(this HttpConfiguration config, object sample, MediaTypeHeaderValue mediaType)
        {
            config.GetHelpPageSamples()[mediaType.MediaType] = sample;
        }

        public static IDictionary<string, object> GetHelpPageSamples(this HttpConfiguration config)
        {
            return (IDictionary<string, object>)config.Properties.GetOrAdd("HelpPageSamples", key => new Dictionary<string, object>());
        }
    }
}
