/*
 * Drives the MVC screens by GET, with the form fields in the query string. It checks the
 * HTML-decoded page for the tag shown, the echoed JSON answer of the matching API, and the Help
 * pages.
 */
using System.Net;
using Xunit;

namespace AMESRestful.Tests;

[Collection("site")]
public class ScreenTests(Site site)
{
    /// <summary>
    /// The tail of every successful API answer, as the pages echo it.
    /// </summary>
    private const string Success = "\"output1\":true,\"output2\":\"success\"";

    [Fact]
    public void Menu_LinksToTheFourScreens()
    {
        var page = site.Get("");
        foreach (var screen in new[] { "Q_Input", "A_Input", "Quality_Defect", "Equipment_Error" })
        {
            Assert.Contains("href=\"/MESInfo_View/" + screen + "\"", page);
        }
    }

    [Fact]
    public void QualityInput_ShowsTheTagAndTheAnswer_OrFormatErrorWithoutWipNo()
    {
        // An empty TagName falls back to the line from the path, upper-cased, plus _Q, and shows
        // it in a disabled field.
        var page = site.Get("MESInfo_View/Q_Input/line1?TagName=&WIP_NO=W1&SIDE=T&TOTAL_QTY=10&FAIL_QTY=1");
        Assert.Contains("value=\"LINE1_Q\" disabled", page);
        Assert.Contains(Success, page);

        // Without WIP_NO the page reports a format error instead of an answer.
        page = site.Get("MESInfo_View/Q_Input/line1?SIDE=T&TOTAL_QTY=10&FAIL_QTY=1");
        Assert.Contains("format error", page);
    }

    [Fact]
    public void ProductionInput_ShowsTheTagAndTheAnswer()
    {
        var page = site.Get("MESInfo_View/A_Input/line2?UPLOAD_TYPE=S&WIP_NO=W1&PLAN_QTY=10&SIDE=T&STD_WORK_TIME=30");
        Assert.Contains("value=\"LINE2_A\" disabled", page);
        Assert.Contains("\"TagName\":\"LINE2_A\"", page);
        Assert.Contains(Success, page);
    }

    [Fact]
    public void QualityDefect_ShowsTheTagAndTheAnswer_OrSendsTheTagGiven()
    {
        var page = site.Get("MESInfo_View/Quality_Defect/line1?TagName=&QD_CODE=Q7");
        Assert.Contains("value=\"LINE1_E\" disabled", page);
        Assert.Contains("\"TagName\":\"LINE1_E\",\"ERR_CODE\":\"Q7\"," + Success, page);

        // A TagName given in the query is sent as it stands rather than the one built from the
        // line.
        page = site.Get("MESInfo_View/Quality_Defect/line1?TagName=MY_E&QD_CODE=Q7");
        Assert.Contains("\"TagName\":\"MY_E\",\"ERR_CODE\":\"Q7\"," + Success, page);
    }

    [Fact]
    public void EquipmentError_SendsNoErrForTheSameCodeTwice()
    {
        // An empty TagName becomes LINE2_E from the line in the path.
        var page = site.Get("MESInfo_View/Equipment_Error/line2?EE_CODE=E5");
        Assert.Contains("\"TagName\":\"LINE2_E\",\"ERR_CODE\":\"E5\"," + Success, page);
        // The page keeps the last code sent in a field, and sending that back with the same code
        // reports NO_ERR instead of E5 again.
        Assert.Contains("name=\"Equipment_code\" value=\"E5\"", page);

        page = site.Get("MESInfo_View/Equipment_Error/line2?TagName=MY_EE&EE_CODE=E5&Equipment_code=E5");
        Assert.Contains("\"TagName\":\"MY_EE\",\"ERR_CODE\":\"NO_ERR\"," + Success, page);
    }

    [Fact]
    public void Help_ListsTheApisAndShowsTheirPages()
    {
        // The Help index links each API by its friendly id, the method and path joined with
        // dashes.
        Assert.Contains("<a href=\"/Help/Api/POST-api-MESInfo_Q\">POST api/MESInfo_Q</a>", site.Get("Help"));

        var page = site.Get("Help/Api/POST-api-MESInfo_Q");
        Assert.Contains("<h1>POST api/MESInfo_Q</h1>", page);
        // The API page lists a sample for application/bson as well as its description.
        Assert.Contains("application/bson", page);
        Assert.Contains("Binary JSON content.", page);

        // An unknown id is answered with 404 by HelpController's Api.
        Assert.Equal(HttpStatusCode.NotFound, site.Http.GetAsync("Help/Api/NO-SUCH-API").Result.StatusCode);
    }
}
