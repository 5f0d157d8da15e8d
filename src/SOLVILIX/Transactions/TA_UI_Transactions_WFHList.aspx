<%@ Page Language="C#" AutoEventWireup="true" CodeFile="TA_UI_Transactions_WFHList.aspx.cs" Inherits="Transactions_TA_UI_Transactions_WFHList" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Work From Home</title></head>
<body>
    <form id="form1" runat="server">
        <h2>Work From Home requests</h2>
        <a href="TA_UI_Transactions_WFHAdd.aspx">Apply Work From Home</a>
        <asp:GridView ID="grd_WFH" runat="server" EmptyDataText="No requests." />
    </form>
</body>
</html>
