using System;
using System.Web;
using System.Web.Security;

namespace Base
{
    /// <summary>
    /// Base of the SOLVILIX pages: a request without a signed-in session goes to the sign-in page.
    /// </summary>
    public class BasePage : System.Web.UI.Page
    {
        protected virtual void Page_Load(object sender, EventArgs e)
        {
            if (Session["EmpAutoID"] == null)
            {
                Response.Redirect(FormsAuthentication.LoginUrl + "?ReturnUrl=" + HttpUtility.UrlEncode(Request.RawUrl));
            }
        }

        protected int GetCompanyId(int empId)
        {
            return Convert.ToInt32(DataAccess.Scalar("SELECT Company_Id FROM Employee WHERE Emp_Id = @p0", empId));
        }
    }
}
