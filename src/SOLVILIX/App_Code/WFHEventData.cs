using System;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;

public class WFHEventData
{
    public class WFHClubbingResult
    {
        public bool WarningGenerated { get; set; }
        public string WarningMessage { get; set; }
        public int ClubbedDaysUsed { get; set; }
    }

    public int GetWFHClubbedDayLimit(int companyId)
    {
        return Convert.ToInt32(DataAccess.Scalar("SELECT WFHClubbedDayLimit FROM Company WHERE Company_Id = @p0", companyId));
    }

    /// <summary>
    /// The year setting that holds the date, or 0 when none does.
    /// </summary>
    public int GetYearSettingsIdForDate(DateTime date)
    {
        return Convert.ToInt32(DataAccess.Scalar("SELECT YearSetting_Id FROM YearSetting WHERE @p0 BETWEEN FromDate AND ToDate", DataAccess.Day(date)));
    }

    /// <summary>
    /// The sessions of the employee's project visits on the date: SessionFrom on the first day, SessionTo on the last, Full day between.
    /// </summary>
    public DataTable GetPROSessionForDate(string empCode, DateTime date)
    {
        return DataAccess.Fill("SELECT CASE WHEN FromDate = @p1 THEN SessionFrom WHEN ToDate = @p1 THEN SessionTo ELSE 'Full day' END AS EffectiveSession"
            + " FROM ProjectVisit WHERE Employee_Code = @p0 AND @p1 BETWEEN FromDate AND ToDate AND " + DataAccess.Live, empCode, DataAccess.Day(date)).Tables[0];
    }

    public bool HasPROOverlap(string empCode, DateTime fromDate, DateTime toDate)
    {
        return Convert.ToInt32(DataAccess.Scalar("SELECT COUNT(*) FROM ProjectVisit WHERE Employee_Code = @p0 AND FromDate <= @p2 AND ToDate >= @p1 AND " + DataAccess.Live,
            empCode, DataAccess.Day(fromDate), DataAccess.Day(toDate))) > 0;
    }

    public DataTable GetWFHSessionForDate(string empCode, DateTime date)
    {
        return DataAccess.Fill("SELECT d.Session FROM WFHDetail d JOIN WFH w ON w.WFH_ID = d.WFH_ID WHERE w.Employee_Code = @p0 AND d.WFH_Date = @p1 AND " + DataAccess.Live,
            empCode, DataAccess.Day(date)).Tables[0];
    }

    public bool HasWFHOverlap(string empCode, DateTime fromDate, DateTime toDate, int excludeWFHId)
    {
        return Convert.ToInt32(DataAccess.Scalar("SELECT COUNT(*) FROM WFH WHERE Employee_Code = @p0 AND FromDate <= @p2 AND ToDate >= @p1 AND WFH_ID <> @p3 AND " + DataAccess.Live,
            empCode, DataAccess.Day(fromDate), DataAccess.Day(toDate), excludeWFHId)) > 0;
    }

    /// <summary>
    /// A WFH date is clubbed when the day before or after it is a Saturday, a Sunday, a holiday of the employee's company or a
    /// day of the employee's leave. Per year setting period the days used are the clubbed days on record plus the new ones;
    /// above the limit (when set) a warning is generated. With save, the clubbed WFHDetail rows of wfhId are marked.
    /// </summary>
    public WFHClubbingResult RunClubbingEngine(int? wfhId, string empCode, List<DateTime> dates, int limit, bool save, SqliteConnection con, SqliteTransaction tran)
    {
        WFHClubbingResult result = new WFHClubbingResult();
        Dictionary<int, int> newDaysByPeriod = new Dictionary<int, int>();
        foreach (DateTime date in dates)
        {
            if (!IsOffOrLeave(empCode, date.AddDays(-1), con, tran) && !IsOffOrLeave(empCode, date.AddDays(1), con, tran))
            {
                continue;
            }
            int period = GetYearSettingsIdForDate(date);
            newDaysByPeriod[period] = (newDaysByPeriod.ContainsKey(period) ? newDaysByPeriod[period] : 0) + 1;
            if (save && wfhId.HasValue)
            {
                DataAccess.NonQuery(con, tran, "UPDATE WFHDetail SET IsClubbed = 1 WHERE WFH_ID = @p0 AND WFH_Date = @p1", wfhId.Value, DataAccess.Day(date));
            }
        }
        foreach (KeyValuePair<int, int> period in newDaysByPeriod)
        {
            int used = period.Value + Convert.ToInt32(DataAccess.Scalar(con, tran, "SELECT COUNT(*) FROM WFHDetail d JOIN WFH w ON w.WFH_ID = d.WFH_ID"
                + " JOIN YearSetting y ON d.WFH_Date BETWEEN y.FromDate AND y.ToDate WHERE y.YearSetting_Id = @p0 AND w.Employee_Code = @p1 AND d.IsClubbed = 1"
                + " AND w.WFH_ID <> @p2 AND " + DataAccess.Live, period.Key, empCode, wfhId ?? 0));
            result.ClubbedDaysUsed = Math.Max(result.ClubbedDaysUsed, used);
            if (limit > 0 && used > limit)
            {
                result.WarningGenerated = true;
                result.WarningMessage = "This request takes the clubbed WFH days of the year to " + used + ", above the annual limit of " + limit + ".";
            }
        }
        return result;
    }

    private bool IsOffOrLeave(string empCode, DateTime day, SqliteConnection con, SqliteTransaction tran)
    {
        if (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday)
        {
            return true;
        }
        return Convert.ToInt32(DataAccess.Scalar(con, tran, "SELECT (SELECT COUNT(*) FROM Holiday h JOIN Employee e ON e.Company_Id = h.Company_Id"
            + " WHERE e.Employee_Code = @p0 AND h.Holiday_Date = @p1) + (SELECT COUNT(*) FROM LeaveApplication WHERE Employee_Code = @p0"
            + " AND @p1 BETWEEN Leave_FromDate AND Leave_ToDate AND " + DataAccess.Live + ")", empCode, DataAccess.Day(day))) > 0;
    }

    /// <summary>
    /// Saves the WFH header and one detail row per date with its session, marks its clubbed days in the same transaction
    /// and returns the new WFH_ID. Remarks arrive with each quote doubled and are stored as typed.
    /// </summary>
    public int SubmitWFHEntry(string empCode, int empId, List<KeyValuePair<DateTime, string>> dateSessions, string reason, string remarks, string status, int companyId,
        ref bool warningGenerated, ref int clubbedDaysUsed, int createdBy)
    {
        int limit = GetWFHClubbedDayLimit(companyId);
        using (SqliteConnection con = DataAccess.Open())
        using (SqliteTransaction tran = con.BeginTransaction())
        {
            DataAccess.NonQuery(con, tran, "INSERT INTO WFH(Emp_Id, Employee_Code, FromDate, ToDate, Reason, Remarks, Status, Company_Id, CreatedBy, CreatedOn)"
                + " VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, datetime('now', 'localtime'))", empId, empCode, DataAccess.Day(dateSessions[0].Key),
                DataAccess.Day(dateSessions[dateSessions.Count - 1].Key), reason, remarks.Replace("''", "'"), status, companyId, createdBy);
            int wfhId = Convert.ToInt32(DataAccess.Scalar(con, tran, "SELECT last_insert_rowid()"));
            List<DateTime> dates = new List<DateTime>();
            foreach (KeyValuePair<DateTime, string> ds in dateSessions)
            {
                DataAccess.NonQuery(con, tran, "INSERT INTO WFHDetail(WFH_ID, WFH_Date, Session) VALUES(@p0, @p1, @p2)", wfhId, DataAccess.Day(ds.Key), ds.Value);
                dates.Add(ds.Key);
            }
            WFHClubbingResult r = RunClubbingEngine(wfhId, empCode, dates, limit, true, con, tran);
            warningGenerated = r.WarningGenerated;
            clubbedDaysUsed = r.ClubbedDaysUsed;
            tran.Commit();
            return wfhId;
        }
    }
}
