using System;
using System.Globalization;
using System.Net.Mail;
using System.Web;

public class cls_Common
{
    /// <summary>
    /// Records the page's menu as the current menu of the session.
    /// </summary>
    public void menu(string menuName, string menuId)
    {
        HttpContext.Current.Session["MenuName"] = menuName;
        HttpContext.Current.Session["MenuId"] = menuId;
    }

    /// <summary>
    /// Reads a date typed in the user's format (e.g. dd/MM/yyyy) and returns it as yyyy-MM-dd; throws on bad input.
    /// </summary>
    public string DateConvertion(string format, string text)
    {
        return DataAccess.Day(DateTime.ParseExact(text, format, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Sends an HTML mail through the SMTP server that web.config names.
    /// </summary>
    public void SendMail(MailMessage mail)
    {
        mail.IsBodyHtml = true;
        using (SmtpClient client = new SmtpClient())
        {
            client.Send(mail);
        }
    }
}
