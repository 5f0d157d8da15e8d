/*
 * Lists the WFH requests the signed-in employee owns or created, newest WFH_ID first, after
 * base.Page_Load redirects a session without EmpAutoID.
 */
using System;

public partial class Transactions_TA_UI_Transactions_WFHList : Base.BasePage
{
    protected override void Page_Load(object sender, EventArgs e)
    {
        base.Page_Load(sender, e);
        grd_WFH.DataSource = DataAccess.Fill("SELECT Employee_Code, FromDate, ToDate, Reason, Status FROM WFH WHERE Emp_Id = @p0 OR CreatedBy = @p0 ORDER BY WFH_ID DESC",
            Convert.ToInt32(Session["EmpAutoID"]));
        grd_WFH.DataBind();
    }
}
