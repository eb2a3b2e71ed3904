// Stand-in for the plant's SCADA server, which is not rebuilt: it only keeps the tag values that the site sends.
// Arguments: port user password. It listens on 127.0.0.1 and refuses (401) a call without that user and password.
// A POST of {"Tags":[{"Name":..,"Value":..}, ...]} stores the values for the address (which ends in the project's name);
// a GET of the same address answers that project's stored tags as a JSON object of name and value.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json;

var tags = new ConcurrentDictionary<string, ConcurrentDictionary<string, string>>();
string auth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(args[1] + ":" + args[2]));
var listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
listener.Start();
Console.WriteLine("SCADA stand-in on http://127.0.0.1:" + args[0] + "/");
while (true)
{
    var context = listener.GetContext();
    var request = context.Request;
    var response = context.Response;
    var project = tags.GetOrAdd(request.Url.AbsolutePath.TrimEnd('/'), _ => new ConcurrentDictionary<string, string>());
    try
    {
        if (request.Headers["Authorization"] != auth)
        {
            response.StatusCode = 401;
        }
        else if (request.HttpMethod == "POST")
        {
            using var body = JsonDocument.Parse(request.InputStream);
            foreach (var tag in body.RootElement.GetProperty("Tags").EnumerateArray())
            {
                project[tag.GetProperty("Name").GetString()] = tag.GetProperty("Value").GetString();
            }
        }
        else
        {
            response.ContentType = "application/json";
            JsonSerializer.Serialize(response.OutputStream, project);
        }
    }
    catch (Exception)
    {
        response.StatusCode = 400;
    }
    response.Close();
}
