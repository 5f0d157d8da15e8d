<%@ Page Language="C#" AutoEventWireup="true" CodeFile="EmployeeSearch.aspx.cs" Inherits="Transactions_EmployeeSearch" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Employee Search</title></head>
<body>
    <form id="form1" runat="server">
        Code <asp:TextBox ID="txt_EmployeeCode" runat="server" />
        Name <asp:TextBox ID="txt_EmployeeName" runat="server" />
        <asp:Button ID="btn_Search" runat="server" Text="Search" OnClick="btn_Search_Click" />
        <asp:GridView ID="grd_Employees" runat="server" AutoGenerateSelectButton="true" DataKeyNames="Emp_Id,Employee_Code,Employee_FirstName,Employee_LastName"
            OnSelectedIndexChanged="grd_Employees_SelectedIndexChanged" EmptyDataText="No employee found." />
    </form>
</body>
</html>
