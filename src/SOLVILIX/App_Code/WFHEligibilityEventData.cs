using System.Data;

public class WFHEligibilityEventData
{
    /// <summary>
    /// Employees with the code (when given), a name holding the text (when given), of the company (when above 0).
    /// </summary>
    public DataSet SelectEmployees(string employeeCode, string employeeName, int companyId)
    {
        return DataAccess.Fill("SELECT Emp_Id, Employee_Code, Employee_FirstName, Employee_LastName, WFH_Eligible FROM Employee"
            + " WHERE (@p0 = '' OR Employee_Code = @p0) AND (@p1 = '' OR Employee_FirstName || ' ' || Employee_LastName LIKE '%' || @p1 || '%')"
            + " AND (@p2 <= 0 OR Company_Id = @p2) ORDER BY Employee_Code", employeeCode, employeeName, companyId);
    }
}
