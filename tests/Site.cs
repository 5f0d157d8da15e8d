using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SOLVILIX.Tests;

/// <summary>A browser session on the site that test.sh runs on http://127.0.0.1:8080.</summary>
public class Browser
{
    public const string WfhPage = "/Transactions/TA_UI_Transactions_WFHAdd.aspx";
    /// <summary>
    /// The cookie container keeps the sign-in cookie, so each Browser is one signed-in session.
    /// </summary>
    readonly HttpClient http = new(new HttpClientHandler { CookieContainer = new CookieContainer() });
    /// <summary>
    /// These hold the last response; Post sends the form back to Url.
    /// </summary>
    public string Html = "", Url = "";

    public static Browser SignIn(string employeeCode)
    {
        var browser = new Browser();
        // Getting the stub first gives Post its view state and its Url.
        browser.Get("/stubs/SignIn.aspx");
        browser.Post(new() { ["txt_EmployeeCode"] = employeeCode, ["btn_SignIn"] = "Sign in" });
        return browser;
    }

    public string Get(string path) => Send(new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1:8080" + path));

    /// <summary>Posts the current page back with its view state and the given fields.</summary>
    public string Post(Dictionary<string, string> fields)
    {
        // Hidden fields named with two leading underscores, such as the view state, are copied
        // unless the caller already set one, so a given __EVENTTARGET wins. The pattern needs the
        // attributes in the order type, name, id, value.
        foreach (Match m in Regex.Matches(Html, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
            fields.TryAdd(m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value));
        return Send(new HttpRequestMessage(HttpMethod.Post, Url) { Content = new FormUrlEncodedContent(fields) });
    }

    string Send(HttpRequestMessage request)
    {
        var response = http.Send(request);
        // Redirects are followed, so Url is the page finally shown; tests read it to see where
        // they were sent.
        Url = response.RequestMessage!.RequestUri!.ToString();
        Html = response.Content.ReadAsStringAsync().Result;
        // Any non-success status fails the test, with the page as the message.
        Assert.True(response.IsSuccessStatusCode, Html);
        return Html;
    }

    /// <summary>Fills the WFH page, clicks the button and returns the page's alert ("" when none).</summary>
    public string Wfh(string button, string from, string to, string reason = "Personal Work", string sessionFrom = "Full Day", string sessionTo = "Full Day",
        string remarks = "", bool ack = false, Dictionary<string, string>? more = null)
    {
        // A fresh page each time, so the post carries a new form's view state rather than the
        // previous result's.
        Get(WfhPage);
        // The named fields override the same keys in more, and more itself is left unchanged.
        // Posting the button's name with any value raises its click.
        var fields = new Dictionary<string, string>(more ?? new()) { ["txt_FromDate"] = from, ["txt_ToDate"] = to, ["ddl_SessionFrom"] = sessionFrom,
            ["ddl_SessionTo"] = sessionTo, ["ddl_WFHReason"] = reason, ["txt_Remarks"] = remarks, [button] = "x" };
        // An unticked checkbox is not posted at all.
        if (ack) fields["chk_WarningAck"] = "on";
        Post(fields);
        return Regex.Match(Html, @"alert\('([^']*)'\)").Groups[1].Value;
    }

    /// <summary>Previews one day and tells whether the clubbing-limit banner shows.</summary>
    public bool Preview(string date)
    {
        Wfh("btn_CheckLimit", date, date);
        // Any rendering of the panel other than this exact hidden markup counts as shown.
        return !Html.Contains("id=\"div_WarningPanel\" style=\"display:none\"");
    }
}

/// <summary>Fixture rows in the site's database, and the mails its receiver got.</summary>
public static class Db
{
    /// <summary>
    /// Four folders up from the test binaries is taken as the repository root.
    /// </summary>
    static readonly string AppData = Path.Combine(AppContext.BaseDirectory, "../../../../src/SOLVILIX/App_Data");

    /// <summary>The first row of the query, its values joined by '|'.</summary>
    public static string Row(string sql)
    {
        using var con = new SqliteConnection("Data Source=" + Path.Combine(AppData, "SOLVILIX.db"));
        con.Open();
        using var cmd = con.CreateCommand();
        cmd.CommandText = sql;
        using var reader = cmd.ExecuteReader();
        // Empty when there is no row; a NULL value joins as an empty part.
        return reader.Read() ? string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)) : "";
    }

    public static void Company(int id, int limit, int wfhApproval = 0) =>
        Row($"INSERT OR REPLACE INTO Company VALUES({id}, 'Test', {limit}); DELETE FROM Holiday WHERE Company_Id = {id};"
            + $" DELETE FROM ApprovalSettings WHERE Company_Id = {id}; INSERT INTO ApprovalSettings VALUES({id}, {wfhApproval})");

    /// <summary>An employee named "Test CODE" with nothing on record, reporting to MGR001 (2), sanctioned by SAN001 (3).</summary>
    public static void Employee(int id, string code, int company = 1, int group = 3, int eligible = 1)
    {
        // WFHDetail is cleared through its WFH rows, so it must come before WFH in this list.
        foreach (var table in new[] { "WFHDetail", "WFH", "LeaveApplication", "Permission", "ManualEntry", "ProjectVisit", "ShiftRoster" })
            Row(table == "WFHDetail" ? $"DELETE FROM WFHDetail WHERE WFH_ID IN (SELECT WFH_ID FROM WFH WHERE Employee_Code = '{code}')"
                : $"DELETE FROM {table} WHERE Employee_Code = '{code}'");
        Row($"INSERT OR REPLACE INTO Employee VALUES({id}, '{code}', 'Test', '{code}', '{code.ToLower()}@solvilix.local', {company}, {group}, 2, 2, 3, {eligible})");
        // Earlier mails about the code are removed so tests can count the new ones.
        foreach (var mail in Mails(code)) File.Delete(mail.Split('\n')[0]);
    }

    /// <summary>An approved WFH day of the employee already counted as clubbed.</summary>
    public static void ClubbedDay(int empId, string code, string date) =>
        Row($"INSERT INTO WFH(Emp_Id, Employee_Code, FromDate, ToDate, Status) VALUES({empId}, '{code}', '{date}', '{date}', 'Approved');"
            + $" INSERT INTO WFHDetail VALUES(last_insert_rowid(), '{date}', 'Full Day', 1)");

    /// <summary>The mails about the employee, each as its file's path on the first line, then the file.</summary>
    public static List<string> Mails(string code)
    {
        var folder = Path.Combine(AppData, "Mail/new");
        // A missing folder gives an empty list.
        return !Directory.Exists(folder) ? new() : Directory.GetFiles(folder).Select(f => f + "\n" + File.ReadAllText(f)).Where(m => m.Contains($"| {code} - ")).ToList();
    }
}
