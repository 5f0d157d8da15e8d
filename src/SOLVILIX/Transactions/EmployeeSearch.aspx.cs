/*
 * Searches employees by code and name text, passing the company of the session's EmpAutoID, and
 * writes the chosen row into the window that opened this one.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;

/// <summary>
/// The employee search popup of the WFH page: choosing an employee fills the opener's txt_EmployeeId, txt_Name and hdnEmployeeId.
/// </summary>
public partial class Transactions_EmployeeSearch : Base.BasePage
{
    private WFHEligibilityEventData objEligibility = new WFHEligibilityEventData();

    protected void btn_Search_Click(object sender, EventArgs e)
    {
        // Trimmed empty boxes match every employee, because SelectEmployees skips a blank filter.
        grd_Employees.DataSource = objEligibility.SelectEmployees(txt_EmployeeCode.Text.Trim(), txt_EmployeeName.Text.Trim(), GetCompanyId(Convert.ToInt32(Session["EmpAutoID"])));
        grd_Employees.DataBind();
    }

    protected void grd_Employees_SelectedIndexChanged(object sender, EventArgs e)
    {
        DataKey key = grd_Employees.SelectedDataKey;
        string name = key["Employee_FirstName"] + " " + key["Employee_LastName"];
        // JavaScriptStringEncode with quotes wraps the code and name as script string literals, so
        // a quote in a name cannot end the string early.
        string script = "var f = window.opener.document;"
            + " f.getElementById('txt_EmployeeId').value = " + HttpUtility.JavaScriptStringEncode(Convert.ToString(key["Employee_Code"]), true) + ";"
            + " f.getElementById('txt_Name').value = " + HttpUtility.JavaScriptStringEncode(name, true) + ";"
            + " f.getElementById('hdnEmployeeId').value = '" + key["Emp_Id"] + "'; window.close();";
        ClientScript.RegisterStartupScript(GetType(), "Choose", script, true);
    }
}
