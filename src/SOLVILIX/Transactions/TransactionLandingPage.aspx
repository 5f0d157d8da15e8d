<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Transactions</title></head>
<body>
    <h2>Transactions</h2>
    <a href="TA_UI_Transactions_WFHList.aspx">Work From Home requests</a> |
    <a href="TA_UI_Transactions_WFHAdd.aspx">Apply Work From Home</a>
</body>
</html>
