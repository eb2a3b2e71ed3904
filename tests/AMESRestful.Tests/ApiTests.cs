using System.Net;
using System.Text.Json;
using Xunit;

namespace AMESRestful.Tests;

[Collection("site")]
public class ApiTests(Site site)
{
    /// <summary>
    /// W followed by eight upper-case hex digits. It is upper-case because the site upper-cases
    /// what it receives, so answers and logs hold the same text.
    /// </summary>
    private static readonly string Wip = "W" + Guid.NewGuid().ToString("N")[..8].ToUpper();

    // A production record in the form that the screens send: a JSON string in single quotes, with a trailing comma
    private static string RecordA(string tag) =>
        "'{\"TagName\":\"" + tag + "\",\"TagInfo\":[{\"UPLOAD_TYPE\":\"S\",\"LINE_DESC\":\"line1\",\"WIP_NO\":\"" + Wip
        + "\",\"PLAN_QTY\":\"10\",\"SIDE\":\"T\",\"START_TIME\":\"2026-12-13 08:00:00\",\"STD_WORK_TIME\":\"30\",}]}'";

    private static string RecordQ(string tag) =>
        "'{\"TagName\":\"" + tag + "\",\"TagInfo\":[{\"LINE_DESC\":\"line1\",\"WIP_NO\":\"" + Wip
        + "\",\"PN\":\"p1\",\"LOT\":\"l1\",\"SIDE\":\"T\",\"TOTAL_QTY\":\"10\",\"FAIL_QTY\":\"1\",}]}'";

    private static void AssertRecordA(JsonElement answer)
    {
        // Absent PN, LOT and END_TIME come back as empty strings. The start time, sent without an
        // offset, comes back as a round-trip timestamp with +08:00. ProjName and NodeName come
        // from Setup.ini.
        string[] expected = ["LINE1_A", "S", "LINE1", Wip, "", "", "10", "T", "2026-12-13T08:00:00.0000000+08:00", "", "30", "AMES", "NODE1", "success"];
        string[] names = ["TagName", "UPLOAD_TYPE", "LINE_DESC", "WIP_NO", "PN", "LOT", "PLAN_QTY", "SIDE", "START_TIME", "END_TIME", "STD_WORK_TIME", "ProjName", "NodeName", "output2"];
        Assert.Equal(expected, names.Select(n => answer.GetProperty(n).GetString()));
        Assert.True(answer.GetProperty("output1").GetBoolean());
    }

    [Fact]
    public void Values_AnswersTheSampleValues()
    {
        Assert.Equal("[\"value1\",\"value2\"]", site.Http.GetStringAsync("api/values").Result);
        Assert.Equal("\"value\"", site.Http.GetStringAsync("api/values/5").Result);
    }

    [Fact]
    public void ProductionRecord_IsAnsweredUpperCasedAndLogged()
    {
        // The tag is sent in lower case, and the answer expects LINE1_A.
        var (status, answer) = site.Post("api/MESInfo_A", RecordA("line1_a"));
        Assert.Equal(HttpStatusCode.OK, status);
        AssertRecordA(answer);
        Assert.Contains(Site.Log("A"), line => line.Contains("\"WIP_NO\":\"" + Wip + "\""));

        // A time with an offset or a zone keeps its instant and gets no second offset
        (status, answer) = site.Post("api/MESInfo_A", RecordA("line1_a").Replace("08:00:00\"", "08:00:00+08:00\",\"END_TIME\":\"2026-12-13T00:00:00Z\""));
        var midnight = DateTimeOffset.Parse("2026-12-13T00:00:00Z");
        // Both are compared as instants: 08:00 at +08:00 and 00:00Z are both midnight UTC.
        Assert.Equal([midnight, midnight], new[] { "START_TIME", "END_TIME" }.Select(n => DateTimeOffset.Parse(answer.GetProperty(n).GetString())));
    }

    [Fact]
    public void ProductionRecordAsObject_IsAnsweredOnlyUnderJson()
    {
        // Under /JSON the body is a plain JSON object, so the single quotes and the trailing comma
        // are stripped.
        var (status, answer) = site.Post("api/MESInfo_A/JSON", RecordA("LINE1_A").Trim('\'').Replace(",}", "}"));
        Assert.Equal(HttpStatusCode.OK, status);
        AssertRecordA(answer);

        (status, answer) = site.Post("api/MESInfo_A/XML", "{\"TagName\":\"LINE1_A\"}");
        Assert.Equal(HttpStatusCode.BadRequest, status);
        Assert.Equal("fail", answer.GetProperty("output2").GetString());
    }

    [Fact]
    public void QualityRecord_AnswersItsSevenFields()
    {
        var (status, answer) = site.Post("api/MESInfo_Q", RecordQ("LINE1_Q"));
        Assert.Equal(HttpStatusCode.OK, status);
        string[] names = ["LINE_DESC", "WIP_NO", "PN", "LOT", "SIDE", "TOTAL_QTY", "FAIL_QTY", "output2"];
        // p1 and l1 come back as P1 and L1 because the site upper-cases what it receives.
        Assert.Equal(["LINE1", Wip, "P1", "L1", "T", "10", "1", "success"], names.Select(n => answer.GetProperty(n).GetString()));
        Assert.Contains(Site.Log("Q"), line => line.Contains(Wip));
    }

    [Fact]
    public void ErrorCode_AnswersTagAndCodeAndIsLogged()
    {
        var (status, answer) = site.Post("api/ErrorCode", "'{\"TagName\":\"LINE1_E\",\"TagInfo\":[{\"ERR_CODE\":\"" + Wip + "\",}]}'");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(["LINE1_E", Wip, "success"], new[] { "TagName", "ERR_CODE", "output2" }.Select(n => answer.GetProperty(n).GetString()));
        Assert.Contains(Site.Log("E"), line => line.Contains(Wip));
    }

    private static Dictionary<string, string> WaitForScada(string tag, string value)
    {
        var tags = Site.ScadaTags();
        // Polls every 200 ms for up to 30 seconds. It returns the last tags read either way, so a
        // timeout shows up as a failed assertion rather than an exception.
        for (var until = DateTime.Now.AddSeconds(30); DateTime.Now < until && tags.GetValueOrDefault(tag) != value; Thread.Sleep(200))
        {
            tags = Site.ScadaTags();
        }
        return tags;
    }

    [Fact]
    public void QueuedRecords_ReachTheScadaServer()
    {
        site.Post("api/MESInfo_A", RecordA("SCADA_A"));
        site.Post("api/MESInfo_Q", RecordQ("SCADA_Q"));
        // The Q record is posted second and index 1 holds its WIP_NO. The sender works through the
        // queue in order, so once this arrives the A record has gone too.
        var tags = WaitForScada("SCADA_Q(1)", Wip);
        // Each field goes to its own indexed tag, e.g. SCADA_A(2) holds the WIP_NO.
        Assert.Equal(["S", "LINE1", Wip, "", "", "10", "T", "2026-12-13T08:00:00.0000000+08:00", "", "30"], Enumerable.Range(0, 10).Select(i => tags.GetValueOrDefault($"SCADA_A({i})")));
        Assert.Equal(["LINE1", Wip, "P1", "L1", "T", "10", "1"], Enumerable.Range(0, 7).Select(i => tags.GetValueOrDefault($"SCADA_Q({i})")));
    }

    [Fact]
    public void RefusedRecords_WaitInTheQueueUntilTheScadaServerIsBack()
    {
        site.WithoutScada(() =>
        {
            var first = site.Post("api/MESInfo_A", RecordA("WAIT1_A")).Item2.GetProperty("QueCount").GetInt32();
            // Longer than the sender's one-second pause after a refusal, so the first record has
            // been retried and refused. It is still queued, and the second post raises the count
            // by exactly one.
            Thread.Sleep(1500);
            Assert.Equal(first + 1, site.Post("api/MESInfo_A", RecordA("WAIT2_A")).Item2.GetProperty("QueCount").GetInt32());
        });
        Assert.Equal(Wip, WaitForScada("WAIT2_A(2)", Wip).GetValueOrDefault("WAIT1_A(2)"));
    }
}
