/*
 * Backs the page that files a Work From Home request, either for the signed-in employee or, when
 * the user may act for others, for an employee chosen on the page. Page_Load copies session values
 * into fields, sets the labels, decides canRaiseForOthers and checks rights on every request. The
 * clubbing preview and Submit both expand the From/To dates and sessions into a per-day list and
 * resolve the target employee. Submit then runs a chain of checks, each of which stops with a
 * browser alert. If all pass, it picks an approval status, saves the entry and sends notification
 * mails whose failures are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Net.Mail;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Web;
using System.Web.UI;

public partial class Transactions_TA_UI_Transactions_WFHAdd : Base.BasePage, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Checks the user group's rights in UserRights. The data-access helpers below are also created
    /// fresh for each request of the page.
    /// </summary>
    private Cls_CheckUser objCheckUser = new Cls_CheckUser();
    /// <summary>
    /// Built in each Page_Load from the session's active language name and read from
    /// App_GlobalResources. Every label, alert and mail text that uses GetString depends on it
    /// being set first.
    /// </summary>
    private ResourceManager rm;
    /// <summary>
    /// The request thread's current culture. It is passed to every GetString lookup, so the
    /// resource strings follow that culture.
    /// </summary>
    private CultureInfo ci;
    /// <summary>
    /// Employee PK id of the signed-in user, taken from Session["EmpAutoID"]. It becomes 0 when the
    /// session value is missing. It is the default target and is sent to SubmitWFHEntry as the
    /// submitting user.
    /// </summary>
    private int gintUserId;
    private string gstrEmployeeCodeId;
    /// <summary>
    /// Date format from Session["MDateFormat"]. It is used to parse the From/To text boxes and to
    /// format dates shown in alerts.
    /// </summary>
    private string gstrDateFormat;
    private string gstrUserGroupName;
    /// <summary>
    /// Computed anew in each Page_Load and read later by ResolveTargetEmployee. Any method that
    /// relies on it must run after Page_Load in the same request.
    /// </summary>
    private bool canRaiseForOthers;

    /// <summary>
    /// Wraps the WFH queries, the clubbed-day limit, the clubbing engine and the final save.
    /// </summary>
    private WFHEventData objWFH = new WFHEventData();
    /// <summary>
    /// Its SelectEmployees lookup by employee code gives both Emp_Id and the WFH_Eligible flag.
    /// </summary>
    private WFHEligibilityEventData objEligibility = new WFHEligibilityEventData();
    private cls_Common objCommon = new cls_Common();
    private ShiftEvenData objShift = new ShiftEvenData();
    private LeaveApplicationEventData objLeaveApplicationEventData = new LeaveApplicationEventData();
    private PermissionEventData objPermission = new PermissionEventData();
    private ManualEntryEventData objManualEntry = new ManualEntryEventData();

    /// <summary>
    /// Runs on every request, postbacks included. It rebuilds the session-derived fields, the
    /// resource manager and the rights check before any button handler runs.
    /// </summary>
    protected override void Page_Load(object sender, EventArgs e)
    {
        base.Page_Load(sender, e);
        gintUserId = Convert.ToInt32(Session["EmpAutoID"]);
        gstrEmployeeCodeId = Convert.ToString(Session["EmployeeCodeId"]);
        gstrDateFormat = Convert.ToString(Session["MDateFormat"]);
        gstrUserGroupName = Convert.ToString(Session["UserGroupName"]);
        Hidden1.Value = Convert.ToString(Session["IDateFormat"]);

        // The session's language value is used as the resource base name. A missing value yields
        // an empty base name, which the later GetString calls depend on.
        rm = new ResourceManager(Convert.ToString(Session["Session_ActiveLanguage"]), Assembly.Load("App_GlobalResources"));
        ci = Thread.CurrentThread.CurrentCulture;
        LoadStrings(ci);

        if (!Page.IsPostBack)
        {
            // Menu setup is done only on the first load; postbacks skip it.
            objCommon.menu("WFH", "339");
        }

        // SuperAdmin always may act for others. Any other group may as well unless
        // Session["IndividualUsers"] is exactly the string "True".
        canRaiseForOthers = gstrUserGroupName == "SuperAdmin" || Convert.ToString(Session["IndividualUsers"]) != "True";
        if (!canRaiseForOthers)
        {
            // Self-only users never see the employee picker or eligibility rows. For them the
            // target stays the signed-in user.
            trEmployeeID.Visible = false;
            trWFHEligibility.Visible = false;
        }

        // Must come after canRaiseForOthers is set, because the eligibility redirect applies only
        // to self-only users.
        UserRights(canRaiseForOthers);

        // Pre-fills the target fields with the user's own identity on the first load only.
        // Postbacks keep whatever the form posts back.
        if (!Page.IsPostBack && !canRaiseForOthers)
        {
            txt_EmployeeId.Text = gstrEmployeeCodeId;
            txt_Name.Text = Convert.ToString(Session["user"]);
            hdnEmployeeId.Value = Convert.ToString(gintUserId);
        }
    }

    /// <summary>
    /// Returns the target employee's PK id and Employee_Code (login username). Admins acting on behalf of another employee have
    /// their target selected via the employee search popup; otherwise the logged-in employee is the target.
    /// </summary>
    private void ResolveTargetEmployee(out int targetEmpId, out string targetEmpCode)
    {
        // Starts from the signed-in user and switches to the selected employee only when every
        // condition below holds.
        targetEmpId = gintUserId;
        targetEmpCode = gstrEmployeeCodeId;
        int tmpId;
        // All must hold: the user may act for others, the hidden id parses to a positive number,
        // and the employee code box is not blank. A hidden id of "0" or a blank code keeps the
        // signed-in user as the target.
        if (canRaiseForOthers && int.TryParse(hdnEmployeeId.Value, out tmpId) && tmpId > 0 && !string.IsNullOrEmpty(txt_EmployeeId.Text.Trim()))
        {
            targetEmpCode = txt_EmployeeId.Text.Trim();
            // The id is looked up again from the typed code rather than taken from the hidden
            // field. The code box therefore decides the target.
            DataSet dsEmp = objEligibility.SelectEmployees(targetEmpCode, string.Empty, 0);
            // If the code matches no row, targetEmpId becomes 0 while targetEmpCode keeps the
            // typed code. Submit then treats this as a different employee and runs its eligibility
            // check on that code.
            targetEmpId = dsEmp.Tables[0].Rows.Count > 0 ? Convert.ToInt32(dsEmp.Tables[0].Rows[0]["Emp_Id"]) : 0;
        }
    }
    /// <summary>
    /// Fills the static labels from the resource manager. rm must already be built, as it is in
    /// Page_Load.
    /// </summary>
    private void LoadStrings(CultureInfo ci)
    {
        lbl_Header.Text = rm.GetString("WFHAdd_Header", ci);
        lbl_IndicatesMandatoryFields.Text = rm.GetString("IndicatesMandatoryFields", ci);
        lbl_Employee.Text = rm.GetString("WFHAdd_Employee", ci);
        lbl_FromDate.Text = rm.GetString("WFHAdd_FromDate", ci);
        lbl_ToDate.Text = rm.GetString("WFHAdd_ToDate", ci);
        lbl_WFHReason.Text = rm.GetString("WFHAdd_Reason", ci);
        lbl_Remarks.Text = rm.GetString("WFHAdd_Remarks", ci);
        chk_WarningAck.Text = rm.GetString("WFHAdd_WarningAck", ci);
    }
    /// <summary>
    /// Gate for the page. It needs an add-privilege row for the user group, and for self-only users
    /// it also needs the WFH_Eligible flag. Either failure redirects to the landing page.
    /// </summary>
    private void UserRights(bool canRaiseForOthers)
    {
        DataSet ds = objCheckUser.checkRights(339, Convert.ToInt32(Session["userGroup_Id"]), "addPrv");
        // An empty result means the group lacks add rights on this screen.
        if (ds.Tables[0].Rows.Count == 0)
        {
            Response.Redirect("TransactionLandingPage.aspx");
            return;
        }
        if (!canRaiseForOthers)
        {
            DataSet dsEmp = objEligibility.SelectEmployees(gstrEmployeeCodeId, string.Empty, 0);
            bool eligible = false;
            // A missing table or row leaves eligible false, so the user is redirected.
            if (dsEmp != null && dsEmp.Tables.Count > 0 && dsEmp.Tables[0].Rows.Count > 0)
            {
                eligible = Convert.ToBoolean(dsEmp.Tables[0].Rows[0]["WFH_Eligible"]);
            }
            if (!eligible)
            {
                Response.Redirect("TransactionLandingPage.aspx");
            }
        }
    }

    /// <summary>
    /// Preview handler: it only refreshes the warning banner and saves nothing.
    /// </summary>
    protected void btn_CheckLimit_Click(object sender, EventArgs e)
    {
        ShowClubbingImpact();
    }

    /// <summary>
    /// Shows the annual clubbing limit warning banner if applying the current From/To date range
    /// would push the target employee past the organization-configured yearly limit. No DB write.
    /// </summary>
    private void ShowClubbingImpact()
    {
        // Exits silently, with no alert, while either date box is blank.
        if (txt_FromDate.Text.Trim() == string.Empty || txt_ToDate.Text.Trim() == string.Empty)
        {
            return;
        }
        List<KeyValuePair<DateTime, string>> dateSessions = BuildDateSessionList();
        // Null means a date failed to parse or To is before From.
        if (dateSessions == null)
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "Alert", "alert('" + rm.GetString("Alert_WFH_InvalidDate", ci) + "');", true);
            return;
        }

        int targetEmpId;
        string targetEmpCode;
        ResolveTargetEmployee(out targetEmpId, out targetEmpCode);
        // The company id of the target employee, not of the signed-in user, selects which limit
        // applies.
        int intCompanyId = GetCompanyId(targetEmpId);

        string warningMessage;
        if (WouldExceedClubbingLimit(dateSessions, targetEmpId, targetEmpCode, intCompanyId, out warningMessage))
        {
            // An empty display value clears the hiding style so the banner shows. The else branch
            // hides it again when the new range stays within the limit.
            div_WarningPanel.Style["display"] = "";
            lbl_WarningText.Text = warningMessage;
        }
        else
        {
            div_WarningPanel.Style["display"] = "none";
        }
    }

    /// <summary>
    /// Runs the clubbing engine for the given dates against the company's clubbed-day limit and
    /// returns true with the engine's warning message when a warning is generated.
    /// </summary>
    private bool WouldExceedClubbingLimit(List<KeyValuePair<DateTime, string>> dateSessions, int targetEmpId, string targetEmpCode, int intCompanyId, out string warningMessage)
    {
        // Ensures the out value is empty, not null, when no warning is produced.
        warningMessage = string.Empty;
        // Only the dates go to the engine; the sessions are dropped. A half day therefore counts
        // the same as a full day here.
        List<DateTime> dates = new List<DateTime>();
        foreach (KeyValuePair<DateTime, string> ds in dateSessions)
        {
            dates.Add(ds.Key);
        }

        // The limit is read per call, so the preview and Submit each query it.
        int limit = objWFH.GetWFHClubbedDayLimit(intCompanyId);
        // WarningGenerated and WarningMessage are the only parts of the result this page reads.
        WFHEventData.WFHClubbingResult r = objWFH.RunClubbingEngine(null, targetEmpCode, dates, limit, false, null, null);
        if (r.WarningGenerated)
        {
            warningMessage = r.WarningMessage;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Expands From Date .. To Date (inclusive) into one date per calendar day. Holidays and weekly offs are not excluded.
    /// </summary>
    private List<DateTime> BuildDateList()
    {
        // Returns null when either box fails to convert or To is before From. Both callers show
        // the same invalid-date alert in that case.
        DateTime fromDate;
        DateTime toDate;
        try
        {
            // DateConvertion rewrites the text according to gstrDateFormat before
            // Convert.ToDateTime parses it. Any exception on either date is caught below.
            fromDate = Convert.ToDateTime(objCommon.DateConvertion(gstrDateFormat, txt_FromDate.Text.Trim()));
            toDate = Convert.ToDateTime(objCommon.DateConvertion(gstrDateFormat, txt_ToDate.Text.Trim()));
        }
        catch
        {
            return null;
        }
        // Equal dates are allowed and give a one-day list.
        if (toDate < fromDate)
        {
            return null;
        }

        List<DateTime> dates = new List<DateTime>();
        // Inclusive loop. For example, From 3rd to To 5th gives the 3rd, 4th and 5th, three
        // entries.
        for (DateTime d = fromDate; d <= toDate; d = d.AddDays(1))
        {
            dates.Add(d);
        }
        return dates;
    }

    /// <summary>
    /// Pairs each date from BuildDateList() with its session: the first date uses SessionFrom, the last uses SessionTo,
    /// and any intermediate date (middle of a multi-day range) is always Full Day.
    /// </summary>
    private List<KeyValuePair<DateTime, string>> BuildDateSessionList()
    {
        // A null from BuildDateList passes straight through, so callers need only one null check.
        List<DateTime> dates = BuildDateList();
        if (dates == null)
        {
            return null;
        }
        List<KeyValuePair<DateTime, string>> result = new List<KeyValuePair<DateTime, string>>();
        // With a single date, i is 0, so only SessionFrom applies and SessionTo is ignored.
        for (int i = 0; i < dates.Count; i++)
        {
            // Middle dates default to Full Day. For example, three days with From "Second Half"
            // and To "First Half" give Second Half, Full Day, First Half.
            string session = "Full Day";
            if (i == 0)
            {
                // The first date takes the From session. The else-if means a one-day range never
                // reaches the To session.
                session = ddl_SessionFrom.SelectedValue;
            }
            else if (i == dates.Count - 1)
            {
                session = ddl_SessionTo.SelectedValue;
            }
            result.Add(new KeyValuePair<DateTime, string>(dates[i], session));
        }
        return result;
    }

    /// <summary>
    /// Validates in a fixed order and stops at the first failure with an alert. The cheap form
    /// checks come first, then the date list, target employee, year settings, PRO, WFH, leave,
    /// permission and manual-entry clashes, and last the clubbing acknowledgement. Only after all
    /// of these does it save and send mail.
    /// </summary>
    protected void btn_Submit_Click(object sender, EventArgs e)
    {
        // Filled by SubmitWFHEntry through ref. They drive the over-limit mail, separately from
        // the page-side warning check below.
        bool warningGenerated = false;
        int clubbedDaysUsed = 0;
        if (txt_FromDate.Text.Trim() == string.Empty || txt_ToDate.Text.Trim() == string.Empty)
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "Alert", "alert('Please select at least one WFH date.');", true);
            return;
        }

        string reason = ddl_WFHReason.SelectedValue;
        if (string.IsNullOrEmpty(reason))
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "Alert", "alert('Please select a Reason before submitting.');", true);
            return;
        }
        string remarks = txt_Remarks.Text.Trim();
        // The "Others" reason requires remarks. The remarks were already trimmed, so whitespace
        // alone counts as empty.
        if (reason == "Others" && remarks == string.Empty)
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "Alert", "alert('Remarks are required when Reason is Others.');", true);
            return;
        }

        // Checked on the trimmed text, so surrounding spaces do not count toward the 250
        // characters.
        if (remarks.Length > 250)
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "Alert", "alert('Remarks cannot exceed 250 characters.');", true);
            return;
        }

        // Compares the raw trimmed strings, not parsed dates. The session pairing rule applies
        // whenever the two texts differ.
        if (txt_FromDate.Text.Trim() != txt_ToDate.Text.Trim())
        {
            // For multi-day ranges, both ends must be Full Day or both must be halves. For
            // example, From Full Day with To First Half is rejected here.
            if (ddl_SessionFrom.SelectedValue == "Full Day" && ddl_SessionTo.SelectedValue != "Full Day")
            {
                ScriptManager.RegisterStartupScript(this, GetType(), "Alert", "alert('Last Date Session must be Full Day when First Date Session is Full Day.');", true);
                return;
            }
            if (ddl_SessionFrom.SelectedValue != "Full Day" && ddl_SessionTo.SelectedValue == "Full Day")
            {
                ScriptManager.RegisterStartupScript(this, GetType(), "Alert", "alert('Last Date Session cannot be Full Day unless First Date Session is also Full Day.');", true);
                return;
            }
        }

        // Built only after the form checks pass. A parse failure or To before From still ends here
        // with the invalid-date alert.
        List<KeyValuePair<DateTime, string>> dateSessions = BuildDateSessionList();
        if (dateSessions == null)
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "Alert", "alert('" + rm.GetString("Alert_WFH_InvalidDate", ci) + "');", true);
            return;
        }

        int targetEmpId;
        string targetEmpCode;
        ResolveTargetEmployee(out targetEmpId, out targetEmpCode);

        // A different target, including the id 0 from a failed lookup, must be WFH eligible. The
        // signed-in user's own eligibility was already enforced in UserRights for self-only users.
        if (targetEmpId != gintUserId)
        {
            DataSet dsEmp = objEligibility.SelectEmployees(targetEmpCode, string.Empty, 0);
            bool eligible = dsEmp != null && dsEmp.Tables.Count > 0 && dsEmp.Tables[0].Rows.Count > 0 && Convert.ToBoolean(dsEmp.Tables[0].Rows[0]["WFH_Eligible"]);
            if (!eligible)
            {
                ScriptManager.RegisterStartupScript(this, GetType(), "Alert", "alert('The selected employee is not eligible for Work From Home.');", true);
                return;
            }
        }

        // The target's company id selects the approval settings and the clubbed-day limit used
        // below.
        int intCompanyId = GetCompanyId(targetEmpId);

        // Fail-fast if any applied date has no Year Setting configured, before the user acknowledges an optional club-limit warning.
        foreach (KeyValuePair<DateTime, string> ds in dateSessions)
        {
            // A result of 0 for any date stops the request. The alert names the first date that
            // has no year setting.
            if (objWFH.GetYearSettingsIdForDate(ds.Key) == 0)
            {
                ScriptManager.RegisterStartupScript(this, GetType(), "Alert", "alert('WFH cannot be applied - no year setting is configured for " + ds.Key.ToString(gstrDateFormat) + ". Please ask an administrator to add it under Organization Settings > Year Setting.');", true);
                return;
            }
        }

        // A single-day half-day WFH only conflicts with a PRO entry that is Full Day or covers the same half;
        // any other request is blocked by any PRO entry in the range.
        bool hasPROOverlap;
        // Only a one-day request for a half day gets the per-session comparison. Every range of
        // two or more days, and every full single day, uses the range query below.
        if (dateSessions.Count == 1 && dateSessions[0].Value != "Full Day")
        {
            hasPROOverlap = false;
            DataTable dtPRO = objWFH.GetPROSessionForDate(targetEmpCode, dateSessions[0].Key);
            if (dtPRO != null)
            {
                foreach (DataRow proRow in dtPRO.Rows)
                {
                    // The comparison ignores case. An existing PRO "First Half" blocks a "First
                    // Half" request but lets a "Second Half" request through, while a PRO "Full
                    // day" blocks either half.
                    string proSession = Convert.ToString(proRow["EffectiveSession"]);
                    if (string.Equals(proSession, "Full day", StringComparison.OrdinalIgnoreCase) || string.Equals(proSession, dateSessions[0].Value, StringComparison.OrdinalIgnoreCase))
                    {
                        hasPROOverlap = true;
                        break;
                    }
                }
            }
        }
        else
        {
            // The range query spans the first to the last date of the request, ignoring sessions.
            hasPROOverlap = objWFH.HasPROOverlap(targetEmpCode, dateSessions[0].Key, dateSessions[dateSessions.Count - 1].Key);
        }
        if (hasPROOverlap)
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "Alert", "alert('WFH cannot be applied - a Project Visits (PRO) entry already exists in this date range.');", true);
            return;
        }

        // Same rule for existing WFH entries: a single-day half-day request may take the other half of an existing partial day.
        bool hasWFHOverlap;
        if (dateSessions.Count == 1 && dateSessions[0].Value != "Full Day")
        {
            hasWFHOverlap = false;
            DataTable dtWFH = objWFH.GetWFHSessionForDate(targetEmpCode, dateSessions[0].Key);
            if (dtWFH != null)
            {
                foreach (DataRow wfhRow in dtWFH.Rows)
                {
                    string existSession = Convert.ToString(wfhRow["Session"]);
                    // "Full Day" is matched exactly, while the half-day match ignores case. Any
                    // row on the day that is Full Day or the same half sets the overlap.
                    if (existSession == "Full Day" || string.Equals(existSession, dateSessions[0].Value, StringComparison.OrdinalIgnoreCase))
                    {
                        hasWFHOverlap = true;
                        break;
                    }
                }
            }
        }
        else
        {
            // The range query covers the same first-to-last span as the PRO check above.
            hasWFHOverlap = objWFH.HasWFHOverlap(targetEmpCode, dateSessions[0].Key, dateSessions[dateSessions.Count - 1].Key, 0);
        }
        if (hasWFHOverlap)
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "Alert", "alert('WFH cannot be applied - a WFH entry already exists in this date range.');", true);
            return;
        }

        // An overlapping Leave on any applied date.
        foreach (KeyValuePair<DateTime, string> ds in dateSessions)
        {
            // The leave lookup takes the date as MM/dd/yyyy in the invariant culture, whatever the
            // user's display format is. Only the first returned row is examined.
            DataTable dtLeave = objManualEntry.CheckLeaveForOnDuty(ds.Key.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), targetEmpCode);
            if (dtLeave != null && dtLeave.Rows.Count > 0)
            {
                string leaveFrom = Convert.ToString(dtLeave.Rows[0]["Leave_SessionFrom"]);
                string leaveTo = Convert.ToString(dtLeave.Rows[0]["Leave_SessionTo"]);
                // The value "NoLeave" in the From session means no leave exists on that date.
                if (leaveFrom != "NoLeave")
                {
                    // The leave is a half day when its From and To sessions match. For example,
                    // First Half to First Half is a half day, while First Half to Second Half
                    // counts as a whole day.
                    bool leaveHalfDay = leaveFrom == leaveTo;
                    // A clash occurs when the WFH is Full Day, when the leave is not a half day,
                    // or when both use the same half. A First Half leave against a Second Half WFH
                    // passes.
                    bool overlapsWFH = ds.Value == "Full Day" || !leaveHalfDay || string.Equals(leaveFrom, ds.Value, StringComparison.OrdinalIgnoreCase);
                    if (overlapsWFH)
                    {
                        ScriptManager.RegisterStartupScript(this, GetType(), "Alert", "alert('WFH cannot be applied - a Leave already exists on " + ds.Key.ToString(gstrDateFormat) + ".');", true);
                        return;
                    }
                }
            }

            // An existing Permission or a Manual Time Entry within the day's shift times.
            DataSet dsShift = objManualEntry.SelectShiftIdforOnduty(targetEmpCode, ds.Key.Year.ToString(), ds.Key.Month.ToString(), ds.Key.Day.ToString());
            // Permission and manual-entry checks run only when the date resolves to a non-null,
            // positive shift id with a shift row. Otherwise this date is not checked for them.
            if (dsShift != null && dsShift.Tables.Count > 0 && dsShift.Tables[0].Rows.Count > 0 && dsShift.Tables[0].Rows[0]["ShiftId"] != DBNull.Value)
            {
                long shiftId = Convert.ToInt64(dsShift.Tables[0].Rows[0]["ShiftId"]);
                if (shiftId > 0)
                {
                    DataSet dsShiftDetails = objShift.SelectShiftById(Convert.ToInt32(shiftId));
                    if (dsShiftDetails != null && dsShiftDetails.Tables.Count > 0 && dsShiftDetails.Tables[0].Rows.Count > 0)
                    {
                        DataRow shiftRow = dsShiftDetails.Tables[0].Rows[0];
                        string baseStartStr = Convert.ToString(shiftRow["Shift_StartTime"]);
                        string baseEndStr = Convert.ToString(shiftRow["Shift_EndTime"]);
                        // Night shifts are skipped.
                        if (baseStartStr.Contains("PM") && baseEndStr.Contains("AM"))
                        {
                            continue;
                        }
                        // The window begins as the full shift. A half-day request narrows it:
                        // First Half keeps the start and ends at the first-half end, and Second
                        // Half begins at the second-half start.
                        string chkSH = baseStartStr;
                        string chkET = baseEndStr;
                        if (ds.Value == "First Half")
                        {
                            chkET = Convert.ToString(shiftRow["Shift_FirstHalf_EndTime"]);
                        }
                        else if (ds.Value == "Second Half")
                        {
                            chkSH = Convert.ToString(shiftRow["Shift_SecondHalf_StartTime"]);
                        }

                        // ToShortDateString follows the current culture. This string is used for
                        // both the permission and manual-entry lookups.
                        string dateStr = ds.Key.ToShortDateString();
                        object permEndTime = objManualEntry.GetPermissionEndTimeForDate(targetEmpCode, dateStr);
                        // Any permission end time on the date blocks the request, whatever the
                        // session. Only DBNull means there is none.
                        if (permEndTime != DBNull.Value)
                        {
                            ScriptManager.RegisterStartupScript(this, GetType(), "Alert", "alert('WFH cannot be applied - a Permission already exists on " + ds.Key.ToString(gstrDateFormat) + ".');", true);
                            return;
                        }

                        // Counts manual entries inside the shift window on this date. Any non-zero
                        // count blocks the request.
                        int manualEntryCount = objManualEntry.CheckManualODEntry(targetEmpCode, dateStr, chkSH, dateStr, chkET);
                        if (manualEntryCount != 0)
                        {
                            ScriptManager.RegisterStartupScript(this, GetType(), "Alert", "alert('WFH cannot be applied - a Manual Time Entry already exists on " + ds.Key.ToString(gstrDateFormat) + ".');", true);
                            return;
                        }
                    }
                }
            }
        }

        string warningMessage;
        // Runs the same check as the preview, so the result reflects the final dates even if the
        // preview was never triggered.
        bool warning = WouldExceedClubbingLimit(dateSessions, targetEmpId, targetEmpCode, intCompanyId, out warningMessage);
        if (warning)
        {
            // Always re-show the banner on a real submit (not just on the on-change preview) -- Submit click itself does a PostBack, which would otherwise hide it again.
            div_WarningPanel.Style["display"] = "";
            lbl_WarningText.Text = warningMessage;
            // When a warning exists, the request proceeds only after the acknowledgement box is
            // ticked. Without a warning the box is ignored.
            if (!chk_WarningAck.Checked)
            {
                ScriptManager.RegisterStartupScript(this, GetType(), "Alert", "alert('Please acknowledge the annual clubbing limit warning before submitting.');", true);
                return;
            }
        }

        // Approved is the default when approval is not enabled for WFH entries in the company
        // settings or no settings row exists.
        string approvalStatus = "Approved";
        DataSet dsApprovalSettings = objShift.SelectApprovalSettings(intCompanyId);
        if (dsApprovalSettings != null && dsApprovalSettings.Tables.Count > 0 && dsApprovalSettings.Tables[0].Rows.Count > 0 && Convert.ToBoolean(dsApprovalSettings.Tables[0].Rows[0]["WFHEntry"]))
        {
            // The step depends on the submitting user, the target employee and the session's
            // ReportsBasedOn flag. An empty step becomes Pending.
            string step = objShift.GetApprovalStatus(gintUserId, targetEmpCode, Convert.ToBoolean(Session["ReportsBasedOn"]));
            approvalStatus = string.IsNullOrEmpty(step) ? "Pending" : step;
        }
        // Uses the page-side warning. Only a status that would have been Approved is changed; a
        // Pending or other step is kept.
        if (approvalStatus == "Approved" && warning)
        {
            // A limit-exceeding WFH is never approved automatically.
            approvalStatus = "Forwarded";
        }

        // Single quotes in the remarks are doubled for the saved entry only. The mails receive the
        // remarks unchanged.
        int intWFHId = objWFH.SubmitWFHEntry(targetEmpCode, targetEmpId, dateSessions, reason, remarks.Replace("'", "''"), approvalStatus, intCompanyId, ref warningGenerated, ref clubbedDaysUsed, gintUserId);

        string sessionFromText = dateSessions[0].Value;
        string sessionToText = dateSessions[dateSessions.Count - 1].Value;
        // Mail date text keeps the user's typed dates and appends a non-Full Day session in
        // brackets. For example, a From of "Second Half" appears with " (Second Half)" after the
        // date.
        string wfhFromDateText = txt_FromDate.Text.Trim() + (sessionFromText != "Full Day" ? " (" + sessionFromText + ")" : string.Empty);
        string wfhToDateText = txt_ToDate.Text.Trim() + (sessionToText != "Full Day" ? " (" + sessionToText + ")" : string.Empty);
        // Approved requests notify the employee; forwarded ones the sanction authority; others the reporting manager.
        string notifyMailId = string.Empty;
        // For an Approved request, a self-submission mails the login address. For another employee
        // it uses that employee's email, then the reporting manager's if that is empty.
        if (approvalStatus == "Approved")
        {
            if (targetEmpId == gintUserId)
            {
                notifyMailId = Convert.ToString(Session["loginEmailId"]);
            }
            else
            {
                DataSet dsEmp = objPermission.SelectEmployeeEmailById(targetEmpId);
                notifyMailId = dsEmp != null && dsEmp.Tables.Count > 0 && dsEmp.Tables[0].Rows.Count > 0 ? Convert.ToString(dsEmp.Tables[0].Rows[0]["EmailId"]) : string.Empty;
                if (string.IsNullOrEmpty(notifyMailId))
                {
                    DataSet dsReportingTo = objPermission.SelectMailIdOfReportingTo(targetEmpId);
                    notifyMailId = dsReportingTo != null && dsReportingTo.Tables.Count > 0 && dsReportingTo.Tables[0].Rows.Count > 0 ? Convert.ToString(dsReportingTo.Tables[0].Rows[0]["EmailId"]) : string.Empty;
                }
            }
        }

        // Both addresses are looked up for every submission, because they serve as To recipients
        // and also fill the copy list.
        DataSet dsTargetReportingTo = objPermission.SelectMailIdOfReportingTo(targetEmpId);
        string targetReportingToMailId = dsTargetReportingTo != null && dsTargetReportingTo.Tables.Count > 0 && dsTargetReportingTo.Tables[0].Rows.Count > 0 ? Convert.ToString(dsTargetReportingTo.Tables[0].Rows[0]["EmailId"]) : string.Empty;

        DataSet dsTargetSanction = objPermission.SelectMailIdOfSanctionAuthority(targetEmpId);
        string targetSanctionAuthorityMailId = dsTargetSanction != null && dsTargetSanction.Tables.Count > 0 && dsTargetSanction.Tables[0].Rows.Count > 0 ? Convert.ToString(dsTargetSanction.Tables[0].Rows[0]["EmailId"]) : string.Empty;

        // Overrides the Approved choice above: Forwarded goes to the sanction authority, and any
        // other non-Approved status goes to the reporting manager.
        if (approvalStatus == "Forwarded")
        {
            notifyMailId = targetSanctionAuthorityMailId;
        }
        else if (approvalStatus != "Approved")
        {
            notifyMailId = targetReportingToMailId;
        }
        // CC the employee, reporting manager and sanction authority so whoever was not picked as "To" still sees the request.
        DataSet dsEmpCC = objPermission.SelectEmployeeEmailById(targetEmpId);
        string empMailIdForCC = dsEmpCC != null && dsEmpCC.Tables.Count > 0 && dsEmpCC.Tables[0].Rows.Count > 0 ? Convert.ToString(dsEmpCC.Tables[0].Rows[0]["EmailId"]) : string.Empty;

        // Entries may be empty or match the To address. SendWFHMail skips blanks and duplicates
        // when it adds copies.
        List<string> ccList = new List<string>();
        ccList.Add(empMailIdForCC);
        ccList.Add(targetReportingToMailId);
        ccList.Add(targetSanctionAuthorityMailId);
        // Joined with semicolons because SendWFHMail splits its copy list on that character.
        string notificationBCC = string.Join(";", ccList.ToArray());

        // Uses the name shown in txt_Name only as a fallback. SendWFHMail prefers the name from
        // the target's employee record.
        SendWFHMail(intWFHId, targetEmpId, notifyMailId, notificationBCC, txt_Name.Text, targetEmpCode, wfhFromDateText, wfhToDateText, reason, remarks, approvalStatus);
        // Depends on the flag returned by SubmitWFHEntry, not on the page-side warning. The mail
        // goes to the sanction authority with the target's email as the copy.
        if (warningGenerated)
        {
            SendWFHOverLimitMail(intWFHId, targetEmpId, targetSanctionAuthorityMailId, empMailIdForCC, txt_Name.Text, targetEmpCode, wfhFromDateText, wfhToDateText, reason, clubbedDaysUsed, objWFH.GetWFHClubbedDayLimit(intCompanyId));
        }

        // Passes a full script element with addScriptTags false. After the alert, location.replace
        // loads the list page.
        string scriptNew = "<script language='javascript'>alert('WFH request submitted successfully.');location.replace('TA_UI_Transactions_WFHList.aspx');</script>";
        ScriptManager.RegisterStartupScript(this, GetType(), "Alert", scriptNew, false);
    }
    /// <summary>
    /// Leaves without saving, going back to the WFH list.
    /// </summary>
    protected void btn_Cancel_Click(object sender, EventArgs e)
    {
        Response.Redirect("TA_UI_Transactions_WFHList.aspx");
    }

    // Uses the 'WFH Application Form' email script template.
    private void SendWFHMail(int WFH_ID,int TargetEmpId,string ToMailId, string CCMailId, string EmployeeName, string EmployeeCodeId, string WFHFromDateText, string WFHToDateText, string Reason, string Remarks, string Status)
    {
        // With no To address, nothing is sent and no error is raised.
        if (string.IsNullOrEmpty(ToMailId))
        {
            return;
        }
        try
        {
            MailMessage mail = new MailMessage();
            // The body template comes from the stored email script. A missing script ends the
            // method without sending.
            DataTable dt = objLeaveApplicationEventData.GetEmailScripts("WFH Application Form");
            if (dt == null || dt.Rows.Count == 0)
            {
                return;
            }
            string emailMsg = Convert.ToString(dt.Rows[0]["ScriptText"]);
            // Sends from the signed-in user's address when the session has one, otherwise from the
            // FromId app setting.
            if (Session["loginEmailId"] != null && Convert.ToString(Session["loginEmailId"]) != string.Empty)
            {
                mail.From = new MailAddress(Convert.ToString(Session["loginEmailId"]));
            }
            else
            {
                mail.From = new MailAddress(System.Configuration.ConfigurationManager.AppSettings.Get("FromId"));
            }
            mail.To.Add(new MailAddress(ToMailId));
            if (!string.IsNullOrEmpty(CCMailId))
            {
                // Skip any CC address already in the To list or already added -- a self-submission's To/CC tiers frequently resolve to the same supervisor mailbox.
                string accumulatedRecipients = ";" + (ToMailId ?? string.Empty) + ";";
                foreach (string addr in CCMailId.Split(new char[] { ';' }))
                {
                    string address = addr.Trim();
                    if (!string.IsNullOrEmpty(address) && accumulatedRecipients.IndexOf(";" + address + ";", StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        mail.CC.Add(new MailAddress(address));
                        accumulatedRecipients = accumulatedRecipients + address + ";";
                    }
                }
            }
            string currentDate = DateTime.Now.ToString(Convert.ToString(Session["MDateFormat"]));
            // TargetEmpId (not the global gintUserId) so an admin acting on behalf of another employee sends the targeted employee's own level/name/ID.
            DataSet dsEmpDetail = objLeaveApplicationEventData.GetEmployeeDetails(TargetEmpId);
            // When no employee detail row exists, the level stays empty and the name falls back to
            // the EmployeeName argument.
            string lvLevelName = dsEmpDetail != null && dsEmpDetail.Tables.Count > 0 && dsEmpDetail.Tables[0].Rows.Count > 0 ? Convert.ToString(dsEmpDetail.Tables[0].Rows[0]["levelName"]) : string.Empty;
            string empNameForMail = dsEmpDetail != null && dsEmpDetail.Tables.Count > 0 && dsEmpDetail.Tables[0].Rows.Count > 0 ? (Convert.ToString(dsEmpDetail.Tables[0].Rows[0]["Employee_FirstName"]) + " " + Convert.ToString(dsEmpDetail.Tables[0].Rows[0]["Employee_LastName"])).Trim() : EmployeeName;
            if (string.IsNullOrWhiteSpace(empNameForMail))
            {
                empNameForMail = EmployeeName;
            }
            // The subject joins the localized form title, today's date in the session format, code
            // and name, and level and status.
            mail.Subject = rm.GetString("email_WFHApplicationForm", ci) + " - " + currentDate + " | " + EmployeeCodeId + " - " + empNameForMail + " | " + lvLevelName + " - " + Status;
            // Each Replace fills one placeholder in the template. Labels come from the resources
            // and values from the arguments. Placeholders missing from the template are left
            // unchanged.
            mail.Body = emailMsg.Replace("<<lblWFHForm>>", rm.GetString("email_WFHApplicationForm", ci));
            mail.Body = mail.Body.Replace("<<ltr_rtl>>", rm.GetString("Direction", ci));
            mail.Body = mail.Body.Replace("<<lblEmployeeID>>", rm.GetString("email_EmployeeId", ci));
            mail.Body = mail.Body.Replace("<<EmployeeID>>", EmployeeCodeId);
            mail.Body = mail.Body.Replace("<<lblEmployeeName>>", rm.GetString("email_EmployeeName", ci));
            mail.Body = mail.Body.Replace("<<EmployeeName>>", empNameForMail);
            mail.Body = mail.Body.Replace("<<lblApplicationDate>>", rm.GetString("email_WFHApplicationDate", ci));
            mail.Body = mail.Body.Replace("<<ApplicationDate>>", currentDate);
            mail.Body = mail.Body.Replace("<<lblWFHDate>>", rm.GetString("email_WFHDate", ci));
            mail.Body = mail.Body.Replace("<<lblFromDate>>", rm.GetString("email_FromDate", ci));
            mail.Body = mail.Body.Replace("<<lblToDate>>", rm.GetString("email_ToDate", ci));
            mail.Body = mail.Body.Replace("<<FromDate>>", WFHFromDateText);
            mail.Body = mail.Body.Replace("<<ToDate>>", WFHToDateText);
            mail.Body = mail.Body.Replace("<<lblReason>>", rm.GetString("email_Reason", ci));
            mail.Body = mail.Body.Replace("<<Reason>>", Reason);
            mail.Body = mail.Body.Replace("<<lblRemarks>>", rm.GetString("email_Remarks", ci));
            mail.Body = mail.Body.Replace("<<Remarks>>", Remarks);
            mail.Body = mail.Body.Replace("<<lblStatus>>", rm.GetString("email_Status", ci));
            mail.Body = mail.Body.Replace("<<Status>>", Status);
            // Only Pending/Forwarded mails carry the approval link; for other statuses it is removed.
            if (Status == "Pending" || Status == "Forwarded")
            {
                // The approval link is the session's host URL plus the WFH id, the status and the
                // approval type as query values.
                mail.Body = mail.Body.Replace("<<LinkData>>", Convert.ToString(Session["HostServerURL"]) + "?WFHID=" + WFH_ID + "&Status=" + Status + "&ApprovalType=WFH");
            }
            else
            {
                // Removes this exact anchor markup. It only has an effect when the template
                // contains this string verbatim.
                string strApprovalLink = "<font face=\"Arial\" size=\"2\"><a href=\"<<LinkData>>\">" + "Click here for approval " + "</a></font>";
                mail.Body = mail.Body.Replace(strApprovalLink, string.Empty);
            }

            // Any exception while building or sending, such as a malformed address, is swallowed
            // by the catch below, so the submit still reports success.
            objCommon.SendMail(mail);
        }
        catch
        {
            // ignore notification failure
        }
    }

    /// <summary>
    /// Emails a separate "annual clubbing limit exceeded" notice to the sanction authority (ToMailId),
    /// copying the employee (CcMailId) when that address differs.
    /// </summary>
    private void SendWFHOverLimitMail(int WFH_ID, int TargetEmpId, string ToMailId, string CcMailId, string EmployeeName, string EmployeeCodeId, string WFHFromDateText, string WFHToDateText, string Reason, int ClubbedDaysUsed, int AnnualLimit)
    {
        // No sanction-authority address means no over-limit mail is sent.
        if (string.IsNullOrEmpty(ToMailId))
        {
            return;
        }
        try
        {
            MailMessage mail = new MailMessage();
            // Uses its own stored script. A missing script ends the method without sending.
            DataTable dt = objLeaveApplicationEventData.GetEmailScripts("WFH Annual Limit Exceeded");
            if (dt == null || dt.Rows.Count == 0)
            {
                return;
            }
            string emailMsg = Convert.ToString(dt.Rows[0]["ScriptText"]);
            if (Session["loginEmailId"] != null && Convert.ToString(Session["loginEmailId"]) != string.Empty)
            {
                mail.From = new MailAddress(Convert.ToString(Session["loginEmailId"]));
            }
            else
            {
                mail.From = new MailAddress(System.Configuration.ConfigurationManager.AppSettings.Get("FromId"));
            }
            mail.To.Add(new MailAddress(ToMailId));
            // Copies the employee only when the address is non-empty and not identical to the To
            // address; this comparison is case-sensitive.
            if (!string.IsNullOrEmpty(CcMailId) && CcMailId != ToMailId)
            {
                mail.CC.Add(new MailAddress(CcMailId));
            }
            string currentDate = DateTime.Now.ToString(Convert.ToString(Session["MDateFormat"]));
            DataSet dsEmpDetail = objLeaveApplicationEventData.GetEmployeeDetails(TargetEmpId);
            string empNameForMail = dsEmpDetail != null && dsEmpDetail.Tables.Count > 0 && dsEmpDetail.Tables[0].Rows.Count > 0 ? (Convert.ToString(dsEmpDetail.Tables[0].Rows[0]["Employee_FirstName"]) + " " + Convert.ToString(dsEmpDetail.Tables[0].Rows[0]["Employee_LastName"])).Trim() : EmployeeName;
            if (string.IsNullOrWhiteSpace(empNameForMail))
            {
                empNameForMail = EmployeeName;
            }
            // The subject text is fixed English rather than a resource string, followed by the
            // date, code and name.
            mail.Subject = "WFH Annual Clubbing Limit Exceeded - " + currentDate + " | " + EmployeeCodeId + " - " + empNameForMail;
            mail.Body = emailMsg.Replace("<<ltr_rtl>>", rm.GetString("Direction", ci));
            mail.Body = mail.Body.Replace("<<lblEmployeeID>>", rm.GetString("email_EmployeeId", ci));
            mail.Body = mail.Body.Replace("<<EmployeeID>>", EmployeeCodeId);
            mail.Body = mail.Body.Replace("<<lblEmployeeName>>", rm.GetString("email_EmployeeName", ci));
            mail.Body = mail.Body.Replace("<<EmployeeName>>", empNameForMail);
            mail.Body = mail.Body.Replace("<<lblApplicationDate>>", rm.GetString("email_WFHApplicationDate", ci));
            mail.Body = mail.Body.Replace("<<ApplicationDate>>", currentDate);
            mail.Body = mail.Body.Replace("<<lblFromDate>>", rm.GetString("email_FromDate", ci));
            mail.Body = mail.Body.Replace("<<lblToDate>>", rm.GetString("email_ToDate", ci));
            mail.Body = mail.Body.Replace("<<FromDate>>", WFHFromDateText);
            mail.Body = mail.Body.Replace("<<ToDate>>", WFHToDateText);
            mail.Body = mail.Body.Replace("<<lblReason>>", rm.GetString("email_Reason", ci));
            mail.Body = mail.Body.Replace("<<Reason>>", Reason);
            // Fills in the clubbed days used as reported by SubmitWFHEntry, along with the limit
            // read again for the company.
            mail.Body = mail.Body.Replace("<<ClubbedDaysUsed>>", ClubbedDaysUsed.ToString());
            mail.Body = mail.Body.Replace("<<AnnualLimit>>", AnnualLimit.ToString());
            // Unlike the application mail, this link always replaces the placeholder and carries
            // no status value.
            mail.Body = mail.Body.Replace("<<LinkData>>", Convert.ToString(Session["HostServerURL"]) + "?WFHID=" + WFH_ID + "&ApprovalType=WFH");

            objCommon.SendMail(mail);
        }
        catch
        {
            // ignore notification failure
        }
    }
}
