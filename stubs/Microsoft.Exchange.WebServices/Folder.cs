// Stand-in for the EWS Managed API's Folder and FolderId (Microsoft.Exchange.WebServices is not served here):
// only the members IncrediMailContactConverter calls; the protocol is written at the top of ExchangeService.cs.
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public class FolderId
    {
        internal readonly string UniqueId;

        internal FolderId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        /// <summary>
        /// Unlike the public FolderId, which keeps a well-known name apart from any unique id, this
        /// stub turns the name into a lowercased id such as inbox.
        /// </summary>
        internal FolderId(WellKnownFolderName folderName) : this(folderName.ToString().ToLowerInvariant()) { }
    }

    public class Folder
    {
        readonly ExchangeService service;

        public Folder(ExchangeService service)
        {
            this.service = service;
        }

        internal Folder(ExchangeService service, XElement folder) : this(service)
        {
            Id = new FolderId((string)folder.Attribute("Id"));
            DisplayName = (string)folder.Attribute("DisplayName");
            FolderClass = (string)folder.Attribute("FolderClass");
        }

        public FolderId Id { get; private set; }

        public string DisplayName { get; set; }

        public string FolderClass { get; set; }

        public static Folder Bind(ExchangeService service, WellKnownFolderName folderName)
        {
            return new Folder(service, service.Call(new XElement("GetFolder", new XAttribute("Id", new FolderId(folderName).UniqueId))));
        }

        public void Save(FolderId parentFolderId)
        {
            XElement reply = service.Call(new XElement("CreateFolder", new XAttribute("ParentId", parentFolderId.UniqueId),
                new XAttribute("DisplayName", DisplayName ?? ""), new XAttribute("FolderClass", FolderClass ?? "")));
            Id = new FolderId((string)reply.Attribute("Id"));
        }
    }
}
