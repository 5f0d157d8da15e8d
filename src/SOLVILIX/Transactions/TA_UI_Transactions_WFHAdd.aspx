<%@ Page Language="C#" AutoEventWireup="true" CodeFile="TA_UI_Transactions_WFHAdd.aspx.cs" Inherits="Transactions_TA_UI_Transactions_WFHAdd" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Apply Work From Home</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:HiddenField ID="Hidden1" runat="server" />
        <asp:HiddenField ID="hdnEmployeeId" runat="server" />
        <h2><asp:Label ID="lbl_Header" runat="server" /></h2>
        <p>* <asp:Label ID="lbl_IndicatesMandatoryFields" runat="server" /></p>
        <table>
            <tr id="trEmployeeID" runat="server">
                <td><asp:Label ID="lbl_Employee" runat="server" /> *</td>
                <td>
                    <asp:TextBox ID="txt_EmployeeId" runat="server" />
                    <asp:TextBox ID="txt_Name" runat="server" />
                    <a href="#" onclick="window.open('EmployeeSearch.aspx', 'EmployeeSearch', 'width=640,height=480'); return false;">Search</a>
                </td>
            </tr>
            <tr id="trWFHEligibility" runat="server">
                <td></td>
                <td>Only employees eligible for Work From Home can be chosen.</td>
            </tr>
            <tr>
                <td><asp:Label ID="lbl_FromDate" runat="server" /> *</td>
                <td>
                    <asp:TextBox ID="txt_FromDate" runat="server" onchange="document.getElementById('btn_CheckLimit').click();" />
                    <asp:DropDownList ID="ddl_SessionFrom" runat="server">
                        <asp:ListItem>Full Day</asp:ListItem>
                        <asp:ListItem>First Half</asp:ListItem>
                        <asp:ListItem>Second Half</asp:ListItem>
                    </asp:DropDownList>
                </td>
            </tr>
            <tr>
                <td><asp:Label ID="lbl_ToDate" runat="server" /> *</td>
                <td>
                    <asp:TextBox ID="txt_ToDate" runat="server" onchange="document.getElementById('btn_CheckLimit').click();" />
                    <asp:DropDownList ID="ddl_SessionTo" runat="server">
                        <asp:ListItem>Full Day</asp:ListItem>
                        <asp:ListItem>First Half</asp:ListItem>
                        <asp:ListItem>Second Half</asp:ListItem>
                    </asp:DropDownList>
                </td>
            </tr>
            <tr>
                <td><asp:Label ID="lbl_WFHReason" runat="server" /> *</td>
                <td>
                    <asp:DropDownList ID="ddl_WFHReason" runat="server">
                        <asp:ListItem Value="">Select</asp:ListItem>
                        <asp:ListItem>Personal Work</asp:ListItem>
                        <asp:ListItem>Health</asp:ListItem>
                        <asp:ListItem>Family Care</asp:ListItem>
                        <asp:ListItem>Others</asp:ListItem>
                    </asp:DropDownList>
                </td>
            </tr>
            <tr>
                <td><asp:Label ID="lbl_Remarks" runat="server" /></td>
                <td><asp:TextBox ID="txt_Remarks" runat="server" TextMode="MultiLine" /></td>
            </tr>
        </table>
        <div id="div_WarningPanel" runat="server" style="display:none">
            <asp:Label ID="lbl_WarningText" runat="server" /><br />
            <asp:CheckBox ID="chk_WarningAck" runat="server" />
        </div>
        <asp:Button ID="btn_CheckLimit" runat="server" OnClick="btn_CheckLimit_Click" style="display:none" />
        <asp:Button ID="btn_Submit" runat="server" Text="Submit" OnClick="btn_Submit_Click" />
        <asp:Button ID="btn_Cancel" runat="server" Text="Cancel" OnClick="btn_Cancel_Click" />
    </form>
</body>
</html>
