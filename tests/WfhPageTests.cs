/*
 * Drives the WFH page end to end through Browser sessions against the running site, then checks
 * the rows and mail files that Db reads back. Each test first resets its employees with
 * Db.Employee. Where the clubbing limit or approval setting matters, the employee gets a company
 * of their own, so one test's rows don't leak into another's; the assembly runs the tests one at a
 * time. Dates are typed as dd/MM/yyyy on the page and stored as yyyy-MM-dd. Wfh returns the page's
 * alert text, which is compared with Saved or an error, and Preview reports whether the clubbing
 * banner shows.
 */
namespace SOLVILIX.Tests;

public class WfhPageTests
{
    /// <summary>
    /// The alert every successful submit is expected to show.
    /// </summary>
    const string Saved = "WFH request submitted successfully.";

    /// <summary>
    /// The three fields the employee search popup fills on the opener, posted so an admin can
    /// submit for that employee.
    /// </summary>
    static Dictionary<string, string> Target(string code, int empId) =>
        new() { ["txt_EmployeeId"] = code, ["txt_Name"] = "Test " + code, ["hdnEmployeeId"] = empId.ToString() };

    /// <summary>Signs in a new employee of a company of their own, with its clubbed-day limit and approval setting.</summary>
    static Browser SignInNew(int id, string code, int limit = 0, string? clubbedDay = null, int wfhApproval = 0)
    {
        // Company id equals the employee id, so its limit, holidays and approval setting belong to
        // this test alone.
        Db.Company(id, limit, wfhApproval);
        Db.Employee(id, code, company: id);
        // The existing clubbed day counts toward the same year period as the dates the test then
        // previews or submits.
        if (clubbedDay != null) Db.ClubbedDay(id, code, clubbedDay);
        return Browser.SignIn(code);
    }

    [Fact]
    public void OpenPage_ShowsTheLabelsForTheSignedInEmployee()
    {
        // Employee in company 1 with the default group and WFH eligibility.
        Db.Employee(101, "OPN001");
        var html = Browser.SignIn("OPN001").Get(Browser.WfhPage);
        Assert.Contains("<span id=\"lbl_Header\">Apply Work From Home</span>", html);
        Assert.Contains("<span id=\"lbl_FromDate\">From Date</span>", html);
        // The hidden id carries the signed-in employee's Emp_Id.
        Assert.Contains("name=\"hdnEmployeeId\" value=\"101\"", html);
        // A plain employee gets no employee picker, unlike ADM001 further down.
        Assert.DoesNotContain("txt_EmployeeId", html);
    }

    [Fact]
    public void OpenPage_SendsAwayWithoutSessionRightsOrEligibility()
    {
        var anonymous = new Browser();
        anonymous.Get(Browser.WfhPage);
        // BasePage sends a session-less request to the sign-in page with the original path as
        // ReturnUrl.
        Assert.Contains("/stubs/SignIn.aspx?ReturnUrl=", anonymous.Url);
        Db.Employee(102, "OPN002", eligible: 0);
        // After signing in, an employee with WFH_Eligible 0 is expected to land on the landing
        // page instead.
        Assert.EndsWith("/Transactions/TransactionLandingPage.aspx", Browser.SignIn("OPN002").Url);
        // Group 9 is given no rights, so its member is expected on the landing page too.
        Db.Row("INSERT OR REPLACE INTO UserGroup VALUES(9, 'NoRights', 0)");
        Db.Employee(103, "OPN003", group: 9);
        Assert.EndsWith("/Transactions/TransactionLandingPage.aspx", Browser.SignIn("OPN003").Url);
    }

    [Fact]
    public void Cancel_GoesBackToTheList()
    {
        var browser = Browser.SignIn("EMP001");
        // Empty dates still reach the cancel button, so Cancel needs no valid input.
        browser.Wfh("btn_Cancel", "", "");
        Assert.EndsWith("/Transactions/TA_UI_Transactions_WFHList.aspx", browser.Url);
    }

    [Fact]
    public void Preview_ShowsTheWarningWhenTheRangePassesTheAnnualLimit()
    {
        var browser = SignInNew(111, "PRV001", limit: 1, clubbedDay: "2027-02-05");
        // 5 March 2027 is a Friday and Saturday follows, so the day is clubbed: 1 new plus the
        // clubbed 5 February gives 2, above the limit of 1.
        Assert.True(browser.Preview("05/03/2027"));
        Assert.Contains("clubbed WFH days of the year to 2, above the annual limit of 1", browser.Html);
        // 10 March is a Wednesday with working days on both sides, so nothing is clubbed and no
        // banner shows.
        Assert.False(browser.Preview("10/03/2027"));
        Assert.Equal("Please enter valid dates: To Date cannot be before From Date.", browser.Wfh("btn_CheckLimit", "10/03/2027", "09/03/2027"));
        // Previews and refused checks must leave no WFH row behind.
        Assert.Equal("0", Db.Row("SELECT COUNT(*) FROM WFH WHERE Employee_Code = 'PRV001' AND FromDate > '2027-03-01'"));
    }

    [Fact]
    public void Clubbing_CountsDaysBesideWeekendsHolidaysAndLeaveWithinTheYearPeriod()
    {
        var browser = SignInNew(112, "PRV002", limit: 1, clubbedDay: "2026-06-05");
        // Only one clubbed day counts in the 2027 period (the new one), which is not above 1.
        Assert.False(browser.Preview("05/03/2027")); // the clubbed day of 2026 counts in its own year only
        Db.ClubbedDay(112, "PRV002", "2027-02-05");
        Assert.True(browser.Preview("05/03/2027")); // Friday
        Assert.False(browser.Preview("10/03/2027"));
        Db.Row("INSERT INTO Holiday VALUES(112, '2027-03-11')");
        // Once 11 March is a holiday of the employee's company, 10 March becomes clubbed.
        Assert.True(browser.Preview("10/03/2027"));
        Db.Row("INSERT INTO LeaveApplication VALUES('PRV002', '2027-03-16', '2027-03-16', 'First Half', 'Second Half', 'Rejected')");
        // A Rejected leave on 16 March doesn't make 17 March clubbed; the same leave as Approved
        // does.
        Assert.False(browser.Preview("17/03/2027"));
        Db.Row("UPDATE LeaveApplication SET Status = 'Approved' WHERE Employee_Code = 'PRV002'");
        Assert.True(browser.Preview("17/03/2027"));
        Db.Company(112, limit: 0);
        // A limit of 0 turns the warning off, however many days are clubbed.
        Assert.False(browser.Preview("05/03/2027"));
    }

    [Fact]
    public void Submit_SavesTheRequestWithItsSessionsAndListsIt()
    {
        Db.Employee(121, "SUB001");
        var browser = Browser.SignIn("SUB001");
        // Positional arguments are reason, session from, session to and remarks; the apostrophe
        // checks that remarks round-trip as typed.
        Assert.Equal(Saved, browser.Wfh("btn_Submit", "02/03/2027", "03/03/2027", "Others", "Second Half", "First Half", "Plumber's visit"));
        // Self-submission in company 1 is stored as Approved, with CreatedBy equal to the
        // employee's own id.
        Assert.Equal("121|2027-03-02|2027-03-03|Others|Plumber's visit|Approved|1|121",
            Db.Row("SELECT Emp_Id, FromDate, ToDate, Reason, Remarks, Status, Company_Id, CreatedBy FROM WFH WHERE Employee_Code = 'SUB001'"));
        // Each date gets its own detail row: the first day keeps its Second Half and the last day
        // its First Half.
        Assert.Equal("2027-03-02 Second Half,2027-03-03 First Half",
            Db.Row("SELECT group_concat(WFH_Date || ' ' || Session) FROM WFHDetail JOIN WFH USING (WFH_ID) WHERE Employee_Code = 'SUB001'"));
        Assert.Contains("<td>2027-03-02</td>", browser.Get("/Transactions/TA_UI_Transactions_WFHList.aspx"));
    }

    [Fact]
    public void Submit_RefusesIncompleteOrInconsistentInput()
    {
        Db.Employee(122, "SUB002");
        var browser = Browser.SignIn("SUB002");
        const string day = "01/03/2027";
        Assert.Equal("Please select at least one WFH date.", browser.Wfh("btn_Submit", "", ""));
        Assert.Equal("Please select a Reason before submitting.", browser.Wfh("btn_Submit", day, day, ""));
        Assert.Equal("Remarks are required when Reason is Others.", browser.Wfh("btn_Submit", day, day, "Others"));
        // 251 characters is one past the allowed 250.
        Assert.Equal("Remarks cannot exceed 250 characters.", browser.Wfh("btn_Submit", day, day, remarks: new string('x', 251)));
        // A Full Day start forces a Full Day end.
        Assert.Equal("Last Date Session must be Full Day when First Date Session is Full Day.", browser.Wfh("btn_Submit", day, "02/03/2027", sessionTo: "First Half"));
        // A half-day start forbids a Full Day end.
        Assert.Equal("Last Date Session cannot be Full Day unless First Date Session is also Full Day.", browser.Wfh("btn_Submit", day, "02/03/2027", sessionFrom: "Second Half"));
        // An impossible date such as 31 February is expected to be reported with the date-order
        // message.
        Assert.Equal("Please enter valid dates: To Date cannot be before From Date.", browser.Wfh("btn_Submit", "31/02/2027", "31/02/2027"));
        // No year setting covers 2030, so the alert names the date.
        Assert.StartsWith("WFH cannot be applied - no year setting is configured for 01/03/2030.", browser.Wfh("btn_Submit", "01/03/2030", "01/03/2030"));
        // None of the refused submits above may have saved anything.
        Assert.Equal("0", Db.Row("SELECT COUNT(*) FROM WFH WHERE Employee_Code = 'SUB002'"));
    }

    [Fact]
    public void Submit_RefusesDaysTakenByWfhProLeavePermissionOrManualEntry()
    {
        var browser = SignInNew(123, "SUB003");
        const string wfh = "WFH cannot be applied - a WFH entry already exists in this date range.";
        Assert.Equal(Saved, browser.Wfh("btn_Submit", "01/03/2027", "01/03/2027", sessionFrom: "First Half"));
        // The same half of the same day is refused, but the other half is accepted, so WFH clashes
        // are checked per session.
        Assert.Equal(wfh, browser.Wfh("btn_Submit", "01/03/2027", "01/03/2027", sessionFrom: "First Half"));
        Assert.Equal(Saved, browser.Wfh("btn_Submit", "01/03/2027", "01/03/2027", sessionFrom: "Second Half"));
        // A range that reaches the fully taken 1 March is refused as a whole.
        Assert.Equal(wfh, browser.Wfh("btn_Submit", "26/02/2027", "01/03/2027"));

        const string pro = "WFH cannot be applied - a Project Visits (PRO) entry already exists in this date range.";
        // The visit starts with the Second Half of 8 March and ends Full Day on 9 March, which is
        // the SessionFrom and SessionTo that GetPROSessionForDate returns for those dates.
        Db.Row("INSERT INTO ProjectVisit VALUES('SUB003', '2027-03-08', '2027-03-09', 'Second Half', 'Full Day', 'Approved')");
        Assert.Equal(pro, browser.Wfh("btn_Submit", "08/03/2027", "08/03/2027", sessionFrom: "Second Half"));
        Assert.Equal(pro, browser.Wfh("btn_Submit", "09/03/2027", "09/03/2027", sessionFrom: "First Half"));
        Assert.Equal(pro, browser.Wfh("btn_Submit", "05/03/2027", "08/03/2027"));
        // The First Half of 8 March is still free.
        Assert.Equal(Saved, browser.Wfh("btn_Submit", "08/03/2027", "08/03/2027", sessionFrom: "First Half"));

        // A First Half leave on 10 March blocks only that half.
        Db.Row("INSERT INTO LeaveApplication VALUES('SUB003', '2027-03-10', '2027-03-10', 'First Half', 'First Half', 'Approved')");
        Assert.Equal("WFH cannot be applied - a Leave already exists on 10/03/2027.", browser.Wfh("btn_Submit", "10/03/2027", "10/03/2027", sessionFrom: "First Half"));
        Assert.Equal(Saved, browser.Wfh("btn_Submit", "10/03/2027", "10/03/2027", sessionFrom: "Second Half"));

        // Both days get shift 1; a permission at 10–11 AM on the 11th and a manual entry at 15:00
        // on the 12th.
        Db.Row("INSERT INTO ShiftRoster VALUES('SUB003', '2027-03-11', 1), ('SUB003', '2027-03-12', 1);"
            + " INSERT INTO Permission VALUES('SUB003', '2027-03-11', '10:00 AM', '11:00 AM', 'Approved');"
            + " INSERT INTO ManualEntry VALUES('SUB003', '2027-03-12 15:00', 'Approved')");
        Assert.Equal("WFH cannot be applied - a Permission already exists on 11/03/2027.", browser.Wfh("btn_Submit", "11/03/2027", "11/03/2027"));
        // The 15:00 entry leaves the First Half of 12 March free but blocks the Second Half.
        Assert.Equal(Saved, browser.Wfh("btn_Submit", "12/03/2027", "12/03/2027", sessionFrom: "First Half"));
        Assert.Equal("WFH cannot be applied - a Manual Time Entry already exists on 12/03/2027.", browser.Wfh("btn_Submit", "12/03/2027", "12/03/2027", sessionFrom: "Second Half"));
    }

    [Fact]
    public void Submit_OverTheLimitWaitsForTheAcknowledgementAndIsForwarded()
    {
        var browser = SignInNew(124, "SUB004", limit: 1, clubbedDay: "2027-02-05");
        // Over the limit, the submit is refused until chk_WarningAck is posted.
        Assert.Equal("Please acknowledge the annual clubbing limit warning before submitting.", browser.Wfh("btn_Submit", "05/03/2027", "05/03/2027"));
        Assert.Equal(Saved, browser.Wfh("btn_Submit", "05/03/2027", "05/03/2027", ack: true));
        // The acknowledged request is stored as Forwarded, and its 5 March detail row is marked as
        // clubbed.
        Assert.Equal("Forwarded|1", Db.Row("SELECT Status, IsClubbed FROM WFH JOIN WFHDetail USING (WFH_ID) WHERE Employee_Code = 'SUB004' AND WFH_Date = '2027-03-05'"));
    }

    [Fact]
    public void Mail_ApprovedRequestGoesToTheEmployeeWithTheSuperiorsCopied()
    {
        Db.Employee(131, "MAL001");
        // An Others reason with remarks whose text must appear in the mail.
        Browser.SignIn("MAL001").Wfh("btn_Submit", "03/03/2027", "03/03/2027", "Others", remarks: "Boiler repair");
        var mail = Assert.Single(Db.Mails("MAL001"));
        Assert.Contains("\nTo: mal001@solvilix.local\n", mail);
        // The copies go to the employee's reporting manager and sanction authority, ids 2 and 3
        // from Db.Employee.
        Assert.Contains("\nCc: ravi.kumar@solvilix.local, meera.iyer@solvilix.local\n", mail);
        Assert.Contains("| MAL001 - Test MAL001 | Executive - Approved", mail);
        Assert.Contains("<td>03/03/2027</td>", mail);
        Assert.Contains("<td>Boiler repair</td>", mail);
        // "<<" checks that no placeholder is left in the body; an approved request carries no
        // approval link.
        Assert.DoesNotContain("<<", mail);
        Assert.DoesNotContain("approval", mail);
    }

    [Fact]
    public void Mail_PendingRequestGoesToTheManagerWithTheLinkAndOverLimitToTheSanctionAuthority()
    {
        // The company sends WFH through approval, so this over-limit, acknowledged request stays
        // Pending and produces two mails.
        SignInNew(132, "MAL002", limit: 1, clubbedDay: "2027-02-05", wfhApproval: 1).Wfh("btn_Submit", "05/03/2027", "05/03/2027", sessionFrom: "First Half", ack: true);
        // WFH_ID and Status are joined into one value so the id can be split off for the link
        // check.
        string id = Db.Row("SELECT WFH_ID || '|' || Status FROM WFH WHERE Employee_Code = 'MAL002' AND FromDate = '2027-03-05'");
        Assert.EndsWith("|Pending", id);
        var mails = Db.Mails("MAL002");
        Assert.Equal(2, mails.Count);
        Assert.DoesNotContain("<<", string.Concat(mails));
        var application = Assert.Single(mails, m => m.Contains("Subject: Work From Home Application"));
        Assert.Contains("\nTo: ravi.kumar@solvilix.local\n", application);
        Assert.Contains("<td>05/03/2027 (First Half)</td>", application);
        // The approval link carries the new WFH_ID, the Pending status and the WFH approval type.
        Assert.Contains("?WFHID=" + id.Split('|')[0] + "&Status=Pending&ApprovalType=WFH\">Click here for approval", application);
        var overLimit = Assert.Single(mails, m => m.Contains("Subject: WFH Annual Clubbing Limit Exceeded"));
        // The over-limit notice goes to the sanction authority, with the employee copied.
        Assert.Contains("\nTo: meera.iyer@solvilix.local\nCc: mal002@solvilix.local\n", overLimit);
        // Used days are the clubbed day on record plus the new one.
        Assert.Contains("used this year: 2 of the annual limit of 1.", overLimit);
    }

    [Fact]
    public void OnBehalf_AdminPicksTheEmployeeInTheSearchPopupAndSubmitsForThem()
    {
        Db.Employee(141, "OBH001");
        var admin = Browser.SignIn("ADM001");
        Assert.Contains("id=\"txt_EmployeeId\"", admin.Get(Browser.WfhPage));
        admin.Get("/Transactions/EmployeeSearch.aspx");
        // The lowercase partial text "obh00" still finds "Test OBH001".
        admin.Post(new() { ["txt_EmployeeName"] = "obh00", ["btn_Search"] = "Search" });
        // Selects the first grid row as a postback, which writes the choice back into the opener's
        // fields.
        admin.Post(new() { ["__EVENTTARGET"] = "grd_Employees", ["__EVENTARGUMENT"] = "Select$0" });
        Assert.Contains("getElementById('txt_EmployeeId').value = \"OBH001\"; f.getElementById('txt_Name').value = \"Test OBH001\"; f.getElementById('hdnEmployeeId').value = '141'", admin.Html);
        Assert.Equal(Saved, admin.Wfh("btn_Submit", "03/03/2027", "03/03/2027", more: Target("OBH001", 141)));
        // The row belongs to the chosen employee, while CreatedBy records the admin (id 1).
        Assert.Equal("141|1|1", Db.Row("SELECT Emp_Id, Company_Id, CreatedBy FROM WFH WHERE Employee_Code = 'OBH001'"));
    }

    [Fact]
    public void OnBehalf_RefusesIneligibleEmployeesOrIndividualUsersAndTakesTheStatusFromTheSubmitter()
    {
        Db.Company(6, limit: 0, wfhApproval: 1);
        Db.Employee(142, "OBH002", company: 6, eligible: 0);
        Db.Employee(143, "OBH003", company: 6);
        // An ineligible target is refused, and nothing is saved for it (checked below).
        Assert.Equal("The selected employee is not eligible for Work From Home.", Browser.SignIn("ADM001").Wfh("btn_Submit", "01/03/2027", "01/03/2027", more: Target("OBH002", 142)));
        // Status follows the submitter: the sanction authority gets Approved, the reporting
        // manager Forwarded (approval is on for company 6), and the admin Pending.
        Browser.SignIn("SAN001").Wfh("btn_Submit", "01/03/2027", "01/03/2027", more: Target("OBH003", 143));
        Browser.SignIn("MGR001").Wfh("btn_Submit", "02/03/2027", "02/03/2027", more: Target("OBH003", 143));
        Browser.SignIn("ADM001").Wfh("btn_Submit", "03/03/2027", "03/03/2027", more: Target("OBH003", 143));
        // Rows are ordered by FromDate, so the statuses and creators line up with the three
        // submits above.
        Assert.Equal("Approved,Forwarded,Pending|3,2,1", Db.Row("SELECT group_concat(Status), group_concat(CreatedBy) FROM (SELECT * FROM WFH WHERE Employee_Code = 'OBH003' ORDER BY FromDate)"));
        Assert.Equal("0", Db.Row("SELECT COUNT(*) FROM WFH WHERE Employee_Code = 'OBH002'"));
        // The employee code and the hidden id disagree; the expected row shows the code decides
        // and Emp_Id becomes 143.
        Browser.SignIn("ADM001").Wfh("btn_Submit", "04/03/2027", "04/03/2027", more: Target("OBH003", 142));
        Assert.Equal("143", Db.Row("SELECT Emp_Id FROM WFH WHERE Employee_Code = 'OBH003' AND FromDate = '2027-03-04'"));
        Db.Employee(144, "OBH004", company: 6);
        // A plain employee who posts someone else's hidden id still submits for themself.
        Assert.Equal(Saved, Browser.SignIn("OBH004").Wfh("btn_Submit", "05/03/2027", "05/03/2027", more: new() { ["hdnEmployeeId"] = "143" }));
        Assert.Equal("OBH004|144", Db.Row("SELECT Employee_Code, Emp_Id FROM WFH WHERE Employee_Code LIKE 'OBH00_' AND FromDate = '2027-03-05'"));
    }
}
