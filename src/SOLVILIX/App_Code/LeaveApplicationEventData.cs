/*
 * Reads a named email script's text, and an employee's name with the level name; the LEFT JOIN
 * still returns the employee when no Level row matches.
 */
using System.Data;

public class LeaveApplicationEventData
{
    public DataTable GetEmailScripts(string scriptName)
    {
        return DataAccess.Fill("SELECT ScriptText FROM EmailScripts WHERE ScriptName = @p0", scriptName).Tables[0];
    }

    public DataSet GetEmployeeDetails(int empId)
    {
        return DataAccess.Fill("SELECT e.Employee_FirstName, e.Employee_LastName, l.levelName FROM Employee e LEFT JOIN Level l ON l.Level_Id = e.Level_Id"
            + " WHERE e.Emp_Id = @p0", empId);
    }
}
