/*
 * Installs the web sticky notes plugin when this user control loads. It first registers the
 * webstickies extension in the site's restExtensions.config XML file, then creates the
 * pluginWebstickies SQL table, and finally shows a link to the sticky note page. Registration
 * looks for an existing ext element with the same assembly attribute, so loading the control again
 * adds no second entry. Table creation runs on every load and writes any SQL error to the response
 * instead of throwing it.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;

namespace installer
{
    public class installerWebSticky : System.Web.UI.UserControl
    {
        // Installer UI literals
        public Literal literalRestExtension, literalDatabaseTable, literalSuccess;
        
        protected void Page_Load(object sender, EventArgs e)
        {
            // Registration comes first. An exception here, such as a missing config file, leaves
            // Page_Load before the table step runs and before the message is set.
            addRestExtensions();
            // CreateTable catches its own exceptions, so the success text below is still set when
            // the table could not be created, for example because it already exists.
            CreateTable();                       
            literalRestExtension.Text = "Webstickies successfuly installed. Try it right now: <a target='_blank' href='/webstickypage.aspx'>WebSTickies</a><br />" + 
                    "Send any comments or bug reports to <a href='mailto:support@mail.example'>support@mail.example</a>.";
        }

        /// <summary>
        /// InitializeComponent is empty, so this override only passes on to the base class, which
        /// raises the Init event.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
        
        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

        }

        /// <summary>
        /// Loads the XML file, adds one ext element if none is found, and saves the file back to
        /// the same path. The new element carries assembly, type and alias attributes. Its type
        /// value names the ws class, and it gets one permission child each for getnotes, savenote
        /// and deletenote, all with allowAll set to true.
        /// </summary>
        private void addRestExtensions() {
            
            XmlDocument restExtensions = new XmlDocument();
            // The same MapPath-plus-name expression is used for Save below, so the file is
            // rewritten in place.
            restExtensions.Load(Server.MapPath("/config/") + "restExtensions.config");

            // Find the right nodes        
            XmlNodeList restExtensionNodes = restExtensions.SelectNodes("//ext [@assembly = '/bin/webstickies']");

            // Only add the extension when it is not registered yet
            if (restExtensionNodes.Count == 0)
            {
                // Extension declaration 
                XmlNode extensionElement = restExtensions.CreateElement("ext");

                // Each attribute is created through the owning document, because XmlDocument
                // accepts only nodes it created itself.
                XmlAttribute assemblyAttr = restExtensions.CreateAttribute("assembly");
                assemblyAttr.Value = "/bin/webstickies";
                extensionElement.Attributes.Append(assemblyAttr);

                XmlAttribute typeAttr = restExtensions.CreateAttribute("type");
                typeAttr.Value = "webstickies.ws";
                extensionElement.Attributes.Append(typeAttr);

                XmlAttribute aliasAttr = restExtensions.CreateAttribute("alias");
                aliasAttr.Value = "ws";
                extensionElement.Attributes.Append(aliasAttr);

                // Extension permission declaration
                XmlNode permissionElement1 = restExtensions.CreateElement("permission");
                // The permission node is appended before its attributes are set. This is fine
                // because the same node reference is changed afterwards.
                extensionElement.AppendChild(permissionElement1);

                XmlAttribute methodAttr1 = restExtensions.CreateAttribute("method");
                methodAttr1.Value = "getnotes";
                permissionElement1.Attributes.Append(methodAttr1);

                XmlAttribute allowAll1 = restExtensions.CreateAttribute("allowAll");
                allowAll1.Value = "true";
                permissionElement1.Attributes.Append(allowAll1);

                // Extension permission declaration
                XmlNode permissionElement2 = restExtensions.CreateElement("permission");
                extensionElement.AppendChild(permissionElement2);

                XmlAttribute methodAttr2 = restExtensions.CreateAttribute("method");
                methodAttr2.Value = "savenote";
                permissionElement2.Attributes.Append(methodAttr2);

                XmlAttribute allowAll2 = restExtensions.CreateAttribute("allowAll");
                allowAll2.Value = "true";
                permissionElement2.Attributes.Append(allowAll2);

                // Extension permission declaration
                XmlNode permissionElement3 = restExtensions.CreateElement("permission");
                extensionElement.AppendChild(permissionElement3);

                XmlAttribute methodAttr3 = restExtensions.CreateAttribute("method");
                methodAttr3.Value = "deletenote";
                permissionElement3.Attributes.Append(methodAttr3);

                XmlAttribute allowAll3 = restExtensions.CreateAttribute("allowAll");
                allowAll3.Value = "true";
                permissionElement3.Attributes.Append(allowAll3);

                // Define the root node
                restExtensions.DocumentElement.AppendChild(extensionElement);

                // Update the nodes
                restExtensions.Save(Server.MapPath("/config/") + "restExtensions.config");
            }
        }

        /// <summary>
        /// Opens a connection with the connection string under the appSettings key umbracoDbDSN and
        /// runs one CREATE TABLE statement. If the key is absent, Get returns null and ToString
        /// throws; the catch below handles that like any other failure.
        /// </summary>
        private void CreateTable()
        {
            try
            {
                // The using block closes the connection even when Open or ExecuteNonQuery throws.
                using (System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection( System.Configuration.ConfigurationManager.AppSettings.Get("umbracoDbDSN").ToString() ))
                {
                    // id is an identity primary key, and user and nodeId are required. isClosed
                    // allows NULL, but ws.getnotes lists only rows where isClosed = 0, so a row
                    // with NULL there is never returned.
                    string commandText =
                        "CREATE TABLE [dbo].[pluginWebstickies](\r\n" +
                        "   [id] [int] IDENTITY(1,1) NOT NULL,\r\n" +
                        "   [user] [int] NOT NULL,\r\n" +
                        "   [noteText] [ntext] NULL,\r\n" +
                        "   [nodeId] [int] NOT NULL,\r\n" +
                        "   [isClosed] [bit] NULL,\r\n" +
                        "   [x] [int] NULL,\r\n" +
                        "   [y] [int] NULL,\r\n" +
                        "CONSTRAINT [PK_pluginWebstickies] PRIMARY KEY CLUSTERED \r\n" +
                        "(\r\n" +
                        "   [id] ASC\r\n" +
                        ") ON [PRIMARY]\r\n" +
                        ") ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]";

                    System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand(commandText, connection);
                    connection.Open();
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // Only the message text is written to the response, and nothing is rethrown.
                Response.Write(ex.Message);
            }
        }
    }
}
