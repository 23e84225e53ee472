// Stand-in for Umbraco 4's business logic: the site's data layer, and a back-office user
// whose id the stand-in sign-in (umbraco/login.aspx) keeps in the UserContext cookie.
using System.Web;
using umbraco.DataLayer;

namespace umbraco.BusinessLogic
{
    public class Application
    {
        public static ISqlHelper SqlHelper { get; } = new SqliteHelper();
    }

    public class User
    {
        public int Id { get; private set; }

        public static User GetCurrent()
        {
            HttpCookie cookie = HttpContext.Current.Request.Cookies["UserContext"];
            int id;
            return cookie != null && int.TryParse(cookie.Value, out id) ? new User { Id = id } : null;
        }
    }
}
