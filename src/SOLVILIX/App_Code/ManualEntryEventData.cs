using System;
using System.Data;
using System.Globalization;

public class ManualEntryEventData
{
    /// <summary>
    /// The employee's leave on the date (MM/dd/yyyy): its SessionFrom on its first day else First Half, its SessionTo on its last day
    /// else Second Half.
    /// </summary>
    public DataTable CheckLeaveForOnDuty(string date, string empCode)
    {
        // A leave spanning several days covers its middle days whole, so only its own first and
        // last days keep the sessions it was applied with. The date must be exactly MM/dd/yyyy or
        // ParseExact throws.
        return DataAccess.Fill("SELECT CASE WHEN Leave_FromDate = @p1 THEN Leave_SessionFrom ELSE 'First Half' END AS Leave_SessionFrom,"
            + " CASE WHEN Leave_ToDate = @p1 THEN Leave_SessionTo ELSE 'Second Half' END AS Leave_SessionTo FROM LeaveApplication"
            + " WHERE Employee_Code = @p0 AND @p1 BETWEEN Leave_FromDate AND Leave_ToDate AND " + DataAccess.Live,
            empCode, DataAccess.Day(DateTime.ParseExact(date, "MM/dd/yyyy", CultureInfo.InvariantCulture))).Tables[0];
    }

    public DataSet SelectShiftIdforOnduty(string empCode, string year, string month, string day)
    {
        // int.Parse throws on a non-numeric part, and the DateTime constructor throws on a day the
        // month lacks, such as 31 for February.
        return DataAccess.Fill("SELECT ShiftId FROM ShiftRoster WHERE Employee_Code = @p0 AND Roster_Date = @p1",
            empCode, DataAccess.Day(new DateTime(int.Parse(year), int.Parse(month), int.Parse(day))));
    }

    /// <summary>
    /// The end time of the employee's permission on the date (a short date of the server's culture), or DBNull.Value when there is none.
    /// </summary>
    public object GetPermissionEndTimeForDate(string empCode, string date)
    {
        // A null result becomes DBNull.Value, so callers test one value for "no permission".
        return DataAccess.Scalar("SELECT Permission_EndTime FROM Permission WHERE Employee_Code = @p0 AND Permission_Date = @p1 AND " + DataAccess.Live,
            empCode, DataAccess.Day(DateTime.Parse(date))) ?? DBNull.Value;
    }

    /// <summary>
    /// How many manual time entries the employee has from fromDate fromTime to toDate toTime (short dates of the server's culture, times as 09:00 AM).
    /// </summary>
    public int CheckManualODEntry(string empCode, string fromDate, string fromTime, string toDate, string toTime)
    {
        // BETWEEN includes both ends, so an entry exactly at either time counts.
        return Convert.ToInt32(DataAccess.Scalar("SELECT COUNT(*) FROM ManualEntry WHERE Employee_Code = @p0 AND Entry_DateTime BETWEEN @p1 AND @p2 AND " + DataAccess.Live,
            empCode, EntryDateTime(fromDate, fromTime), EntryDateTime(toDate, toTime)));
    }

    private string EntryDateTime(string date, string time)
    {
        // The date is parsed in the server's culture and the time in the invariant one, then
        // rewritten as 24-hour. "03:00 PM" ends as Day's text of the date followed by " 15:00".
        return DataAccess.Day(DateTime.Parse(date)) + " " + DateTime.Parse(time, CultureInfo.InvariantCulture).ToString("HH:mm", CultureInfo.InvariantCulture);
    }
}
