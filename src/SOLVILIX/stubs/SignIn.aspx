<%-- Stand-in for SOLVILIX's sign-in, which is not part of this code: an employee code signs in, with no password.
     It sets every session key the WFH page reads, from the employee, the user group and web.config's appSettings. --%>
<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<script runat="server">
    protected void btn_SignIn_Click(object sender, EventArgs e)
    {
        DataSet ds = DataAccess.Fill("SELECT e.*, g.UserGroupName, g.IndividualUsers FROM Employee e JOIN UserGroup g ON g.UserGroup_Id = e.UserGroup_Id WHERE e.Employee_Code = @p0", txt_EmployeeCode.Text.Trim());
        if (ds.Tables[0].Rows.Count == 0)
        {
            lbl_Message.Text = "No employee has this code.";
            return;
        }
        DataRow row = ds.Tables[0].Rows[0];
        Session["EmpAutoID"] = row["Emp_Id"];
        Session["EmployeeCodeId"] = row["Employee_Code"];
        Session["user"] = row["Employee_FirstName"] + " " + row["Employee_LastName"];
        Session["loginEmailId"] = row["EmailId"];
        Session["userGroup_Id"] = row["UserGroup_Id"];
        Session["UserGroupName"] = row["UserGroupName"];
        Session["IndividualUsers"] = Convert.ToBoolean(row["IndividualUsers"]).ToString();
        foreach (string key in new string[] { "MDateFormat", "IDateFormat", "Session_ActiveLanguage", "ReportsBasedOn", "HostServerURL" })
        {
            Session[key] = ConfigurationManager.AppSettings[key];
        }
        Response.Redirect(Request.QueryString["ReturnUrl"] ?? "~/Transactions/TA_UI_Transactions_WFHAdd.aspx");
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Sign in (stand-in)</title></head>
<body>
    <form id="form1" runat="server">
        Employee code <asp:TextBox ID="txt_EmployeeCode" runat="server" />
        <asp:Button ID="btn_SignIn" runat="server" Text="Sign in" OnClick="btn_SignIn_Click" />
        <asp:Label ID="lbl_Message" runat="server" />
    </form>
</body>
</html>
