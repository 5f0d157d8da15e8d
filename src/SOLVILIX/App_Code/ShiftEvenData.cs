using System;
using System.Data;

public class ShiftEvenData
{
    public DataSet SelectApprovalSettings(int companyId)
    {
        return DataAccess.Fill("SELECT * FROM ApprovalSettings WHERE Company_Id = @p0", companyId);
    }

    /// <summary>
    /// "Approved" when the submitter is the target's sanction authority, "Forwarded" when approvals follow reporting and the
    /// submitter is the target's reporting manager, else "".
    /// </summary>
    public string GetApprovalStatus(int submitterEmpId, string targetEmpCode, bool reportsBasedOn)
    {
        return Convert.ToString(DataAccess.Scalar("SELECT CASE WHEN SanctionAuthority = @p1 THEN 'Approved' WHEN @p2 = 1 AND ReportingTo = @p1 THEN 'Forwarded' ELSE '' END"
            + " FROM Employee WHERE Employee_Code = @p0", targetEmpCode, submitterEmpId, reportsBasedOn ? 1 : 0));
    }

    public DataSet SelectShiftById(int shiftId)
    {
        return DataAccess.Fill("SELECT * FROM Shift WHERE Shift_Id = @p0", shiftId);
    }
}
