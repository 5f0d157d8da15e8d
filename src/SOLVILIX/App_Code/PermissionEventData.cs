/*
 * Looks up an employee's own email, or the email of the employee named in their ReportingTo or
 * SanctionAuthority column, by joining Employee to itself on that column.
 */
using System.Data;

public class PermissionEventData
{
    public DataSet SelectEmployeeEmailById(int empId)
    {
        return DataAccess.Fill("SELECT EmailId FROM Employee WHERE Emp_Id = @p0", empId);
    }

    public DataSet SelectMailIdOfReportingTo(int empId)
    {
        return SelectMailIdOf("ReportingTo", empId);
    }

    public DataSet SelectMailIdOfSanctionAuthority(int empId)
    {
        return SelectMailIdOf("SanctionAuthority", empId);
    }

    private DataSet SelectMailIdOf(string superiorColumn, int empId)
    {
        return DataAccess.Fill("SELECT s.EmailId FROM Employee e JOIN Employee s ON s.Emp_Id = e." + superiorColumn + " WHERE e.Emp_Id = @p0", empId);
    }
}
