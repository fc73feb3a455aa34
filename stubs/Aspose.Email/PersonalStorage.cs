// Stand-in for Aspose.Email's Outlook .pst storage (Aspose.Email needs a paid licence and is not served here;
// no served package writes .pst files). It is not a .pst writer: it keeps the folder tree and the added contacts
// and writes the .pst path as a text file whose first line names this format and the store, then each
// folder's full path with its container class and the vCard of each contact in it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
    public enum FileFormatVersion { Unicode }

    public enum StandardIpmFolder { Contacts }

    public class FolderInfo
    {
        readonly FolderInfo parent;
        readonly string containerClass;
        readonly List<FolderInfo> subFolders = new List<FolderInfo>();
        readonly List<MapiContact> contacts = new List<MapiContact>();

        internal FolderInfo(FolderInfo parent, string displayName, string containerClass)
        {
            this.parent = parent;
            DisplayName = displayName;
            this.containerClass = containerClass;
        }

        public string DisplayName { get; private set; }

        public void ChangeDisplayName(string displayName)
        {
            DisplayName = displayName;
        }

        public IEnumerable<FolderInfo> EnumerateFolders()
        {
            return subFolders.ToArray();
        }

        public FolderInfo AddSubFolder(string name)
        {
            return AddSubFolder(name, null);
        }

        public FolderInfo AddSubFolder(string name, string containerClass)
        {
            FolderInfo folder = new FolderInfo(this, name, containerClass);
            subFolders.Add(folder);
            return folder;
        }

        public string RetrieveFullPath()
        {
            return parent == null ? "" : parent.parent == null ? DisplayName : parent.RetrieveFullPath() + "\\" + DisplayName;
        }

        public void AddMapiMessageItem(MapiContact contact)
        {
            contacts.Add(contact);
        }

        internal void Write(StringBuilder text)
        {
            if (parent != null)
                text.Append("FOLDER " + RetrieveFullPath() + " [" + containerClass + "]\r\n");
            foreach (MapiContact contact in contacts)
                text.Append(contact.ToVCard());
            foreach (FolderInfo folder in subFolders)
                folder.Write(text);
        }
    }

    public class PersonalStorage : IDisposable
    {
        const string Format = "Aspose.Email stand-in PST (text), store: ";
        readonly string path;

        PersonalStorage(string path)
        {
            this.path = path;
            Store = new FolderInfo(null, Path.GetFileNameWithoutExtension(path), null);
            RootFolder = new FolderInfo(null, "", null);
        }

        public FolderInfo Store { get; private set; }

        public FolderInfo RootFolder { get; private set; }

        public static PersonalStorage Create(string path, FileFormatVersion version)
        {
            PersonalStorage pst = new PersonalStorage(path);
            File.WriteAllText(path, Format + pst.Store.DisplayName + "\r\n");
            return pst;
        }

        public static PersonalStorage FromFile(string path, bool writable)
        {
            return new PersonalStorage(path);
        }

        public FolderInfo CreatePredefinedFolder(string name, StandardIpmFolder folder)
        {
            return RootFolder.AddSubFolder(name, "IPF.Contact");
        }

        public void Dispose()
        {
            StringBuilder text = new StringBuilder(Format + Store.DisplayName + "\r\n");
            RootFolder.Write(text);
            File.WriteAllText(path, text.ToString());
        }
    }
}
