/*
 * Shared helpers for the sticky note services. ws uses CurrentUser, Umbraco's current back-office
 * user, as its logged-in check, and a null user blocks every call.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using umbraco.BusinessLogic;

namespace webstickies
{
    public class library
    {
        public static User CurrentUser
        {
            get
            {
                return umbraco.BusinessLogic.User.GetCurrent();
            }
        }

        /// <summary>
        /// Returns the named request cookie's value, or "" when the cookie is missing or its value
        /// is empty.
        /// </summary>
        private static string getCookieValue(string Name) {
            string result = "";
            if (HttpContext.Current.Request.Cookies[Name] != null)
            {
                if (HttpContext.Current.Request.Cookies[Name].Value != "")
                {
                    result = HttpContext.Current.Request.Cookies[Name].Value;
                }
            }
            return result;
        }
    }
}
