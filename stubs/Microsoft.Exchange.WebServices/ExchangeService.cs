// Stand-in for the EWS Managed API's ExchangeService (Microsoft.Exchange.WebServices is not served here):
// only the members IncrediMailContactConverter calls. It is a real client of a small protocol of its own,
// which stubs/exchange-server serves:
//
// Every call that reaches the server is one HTTPS POST to service.Url with Basic authentication from the
// WebCredentials and a header "RequestServerVersion: <ExchangeVersion>". The body is one XML element and so
// is the reply; any reply but 200 is an error whose status the exception's message carries.
//   <FindFolders ParentId="P"/>   -> <Folders><Folder Id=".." DisplayName=".." FolderClass=".."/>...</Folders>, the children of P
//   <GetFolder Id="P"/>           -> <Folder Id=".." DisplayName=".." FolderClass=".."/>
//   <CreateFolder ParentId="P" DisplayName=".." FolderClass=".."/> -> <Folder Id="new id" DisplayName=".." FolderClass=".."/>
//   <CreateItem ParentId="P"><Contact><Field Name="GivenName">Ann</Field>...</Contact></CreateItem> -> <Item Id=".."/>
// The well-known folders have the ids "msgfolderroot" and "inbox". A contact sends one Field per value it
// holds; a dictionary entry is named by its key and part: EmailAddress1.Address, Home.Street, MobilePhone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion { Exchange2007_SP1, Exchange2010, Exchange2010_SP1, Exchange2010_SP2, Exchange2013, Exchange2013_SP1 }

    public enum WellKnownFolderName { MsgFolderRoot, Inbox }

    public class WebCredentials
    {
        internal readonly string User;
        internal readonly string Password;

        public WebCredentials(string username, string password)
        {
            User = username;
            Password = password;
        }
    }

    public class Mailbox
    {
        public Mailbox(string smtpAddress) { }
    }

    public class FolderView
    {
        internal readonly int PageSize;

        public FolderView(int pageSize)
        {
            PageSize = pageSize;
        }
    }

    public class ExchangeService
    {
        readonly ExchangeVersion requestedServerVersion;

        public ExchangeService() : this(ExchangeVersion.Exchange2013_SP1) { }

        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
            this.requestedServerVersion = requestedServerVersion;
        }

        public WebCredentials Credentials { get; set; }

        public Uri Url { get; set; }

        public bool UseDefaultCredentials { get; set; }

        public IEnumerable<Folder> FindFolders(WellKnownFolderName parentFolderName, FolderView view)
        {
            return FindFolders(new FolderId(parentFolderName), view);
        }

        public IEnumerable<Folder> FindFolders(FolderId parentFolderId, FolderView view)
        {
            XElement reply = Call(new XElement("FindFolders", new XAttribute("ParentId", parentFolderId.UniqueId)));
            return reply.Elements("Folder").Select(folder => new Folder(this, folder)).Take(view.PageSize).ToList();
        }

        internal XElement Call(XElement request)
        {
            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(Url);
            http.Method = "POST";
            http.ContentType = "text/xml; charset=utf-8";
            http.Headers["RequestServerVersion"] = requestedServerVersion.ToString();
            if (Credentials != null && !UseDefaultCredentials)
                http.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Credentials.User + ":" + Credentials.Password));
            byte[] body = Encoding.UTF8.GetBytes(request.ToString(SaveOptions.DisableFormatting));
            using (Stream stream = http.GetRequestStream())
                stream.Write(body, 0, body.Length);
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)http.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                        throw Failure(response, null);
                    using (Stream stream = response.GetResponseStream())
                        return XElement.Load(stream);
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                throw Failure(response, ex);
            }
        }

        static WebException Failure(HttpWebResponse response, Exception inner)
        {
            return new WebException("The Exchange server answered " + (int)response.StatusCode + " " + response.StatusDescription, inner, WebExceptionStatus.ProtocolError, response);
        }
    }
}
