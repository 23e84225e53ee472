/*
 * Three static methods read, save and close sticky notes stored in pluginWebstickies. They are
 * called through the extension registration that the installer writes, and they reach the database
 * through Umbraco's SqlHelper. Each returns an iterator over a small XML document rooted at
 * ws/ws-notes, or null when no back-office user is logged in. Deleting only sets isClosed, and
 * getnotes filters closed rows out. savenote treats a negative note id as a new note and any other
 * id as an update.
 */
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using umbraco.DataLayer;

namespace webstickies
{
    public class ws
    {
        protected static ISqlHelper SqlHelper
        {
            get { return umbraco.BusinessLogic.Application.SqlHelper; }
        }        

        /// <summary>
        /// Builds one ws-note element per open note on the given node. Example: note 5 at (10,20)
        /// by user 1 with text a&lt;b gives &lt;ws-note id="5" xPosition="10" yPosition="20"
        /// user="1"&gt;a&amp;lt;b&lt;/ws-note&gt;. With no rows the result is
        /// &lt;ws&gt;&lt;ws-notes&gt;&lt;/ws-notes&gt;&lt;/ws&gt;.
        /// </summary>
        public static XPathNodeIterator getnotes(int nodeID) {
            // check if user is logged in
            if (library.CurrentUser != null)
            {
                IRecordsReader dr = SqlHelper.ExecuteReader("select [id], [user], [noteText], [x], [y] from pluginWebstickies where pluginWebstickies.nodeId = @nodeId and isClosed = 0x0",
                SqlHelper.CreateParameter("@nodeId", nodeID));
                XmlDocument xmlDoc = new XmlDocument();
                string xmlString = "";
                // The using statement disposes the reader once the loop ends or throws.
                using (dr)
                while (dr.Read())
                {
                    // The attribute values are integers and need no escaping. Only the note text
                    // is escaped, because it is free text.
                    xmlString = xmlString + "<ws-note id=\"" + dr.GetInt("id").ToString() + "\" xPosition=\"" + dr.GetInt("x") + "\" yPosition=\"" + dr.GetInt("y") + "\" user=\"" + dr.GetInt("user") + "\">";
                    // Add the note text om the xml
                    xmlString = xmlString + System.Security.SecurityElement.Escape(dr.GetString("noteText"));
                    xmlString = xmlString + "</ws-note>";
                }
                xmlDoc.LoadXml("<ws><ws-notes>" + xmlString + "</ws-notes></ws>");
                XPathNavigator xpathNav = xmlDoc.CreateNavigator();
                // Selecting "." from the document navigator gives an iterator over the single root
                // node. The other two methods return their XML the same way.
                XPathNodeIterator xpathIt = xpathNav.Select(".");
                return xpathIt;
            } else return null;
        }

        /// <summary>
        /// For an id of 0 or more, the method overwrites every column of that row. The owner
        /// becomes the current user and isClosed becomes false, so a closed note saved again shows
        /// up in getnotes once more. It returns the same id whether or not a row matched. For a
        /// negative id it inserts a row and returns the SCOPE_IDENTITY value, for example -1 in and
        /// 12 out.
        /// </summary>
        public static XPathNodeIterator savenote(int dbNoteId, int x, int y, int nodeId, string text)
        {
            // check if user is logged in
            if (library.CurrentUser != null)
            {
                // Closed?
                bool isClosed = false;

                if (dbNoteId >= 0)
                {
                    // update existing note
                    SqlHelper.ExecuteNonQuery("UPDATE [dbo].[pluginWebstickies] SET [user] = @user,[noteText] = @noteText,[nodeId] = @nodeId,[isClosed] = @isClosed,[x] = @x,[y] = @y WHERE id = @id",
                     SqlHelper.CreateParameter("@user", library.CurrentUser.Id),
                     SqlHelper.CreateParameter("@noteText", text),
                     SqlHelper.CreateParameter("@nodeId", nodeId),
                     SqlHelper.CreateParameter("@isClosed", isClosed),
                     SqlHelper.CreateParameter("@x", x),
                     SqlHelper.CreateParameter("@y", y),
                     SqlHelper.CreateParameter("@id", dbNoteId)
                    );
                    
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml("<ws><ws-notes><ws-note id=\"" + dbNoteId + "\"/></ws-notes></ws>");
                    XPathNavigator xpathNav = xmlDoc.CreateNavigator();
                    XPathNodeIterator xpathIt = xpathNav.Select(".");
                    return xpathIt;
                }
                else {
                    // Insert the note
                    int newId = SqlHelper.ExecuteScalar<int>("INSERT INTO [dbo].[pluginWebstickies]([user],[noteText],[nodeId],[isClosed],[x],[y]) VALUES(@user,@noteText,@nodeId,0x0,@x,@y);SELECT SCOPE_IDENTITY()",
                     SqlHelper.CreateParameter("@user", library.CurrentUser.Id),
                     SqlHelper.CreateParameter("@noteText", text),
                     SqlHelper.CreateParameter("@nodeId", nodeId),
                     SqlHelper.CreateParameter("@isClosed", isClosed),
                     SqlHelper.CreateParameter("@x", x),
                     SqlHelper.CreateParameter("@y", y)
                    );

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml("<ws><ws-notes><ws-note id=\"" + newId.ToString() + "\"/></ws-notes></ws>");
                    XPathNavigator xpathNav = xmlDoc.CreateNavigator();
                    XPathNodeIterator xpathIt = xpathNav.Select(".");
                    return xpathIt;
                } 
            } else return null;
        }

        /// <summary>
        /// Closes the note by setting isClosed, and never deletes the row. A negative id skips the
        /// database and is returned unchanged, so the caller gets the same response shape either
        /// way.
        /// </summary>
        public static XPathNodeIterator deletenote(int dbNoteId)
        {
            
            // check if user is logged in
            if (library.CurrentUser != null)
            {
                // Closed?
                bool isClosed = true;

                if (dbNoteId >= 0)
                {
                    // update existing note
                    SqlHelper.ExecuteNonQuery("UPDATE [dbo].[pluginWebstickies] SET [isClosed] = @isClosed WHERE id = @id",
                     SqlHelper.CreateParameter("@isClosed", isClosed),
                     SqlHelper.CreateParameter("@id", dbNoteId)
                    );

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml("<ws><ws-notes><ws-note id=\"" + dbNoteId + "\"/></ws-notes></ws>");
                    XPathNavigator xpathNav = xmlDoc.CreateNavigator();
                    XPathNodeIterator xpathIt = xpathNav.Select(".");
                    return xpathIt;
                }
                else
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml("<ws><ws-notes><ws-note id=\"" + dbNoteId + "\"/></ws-notes></ws>");
                    XPathNavigator xpathNav = xmlDoc.CreateNavigator();
                    XPathNodeIterator xpathIt = xpathNav.Select(".");
                    return xpathIt;
                }
            }
            else return null;
        }
    }
}
