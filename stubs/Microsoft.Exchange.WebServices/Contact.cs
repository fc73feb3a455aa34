// Stand-in for the EWS Managed API's Contact and the types it holds (Microsoft.Exchange.WebServices is not
// served here): only the members IncrediMailContactConverter calls; Save sends CreateItem, as written at the
// top of ExchangeService.cs.
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum PhysicalAddressKey { Business, Home, Other }

    public enum EmailAddressKey { EmailAddress1, EmailAddress2, EmailAddress3 }

    public enum PhoneNumberKey
    {
        AssistantPhone, BusinessFax, BusinessPhone, BusinessPhone2, Callback, CarPhone, CompanyMainPhone, HomeFax, HomePhone,
        HomePhone2, Isdn, MobilePhone, OtherTelephone, Pager, PrimaryPhone, RadioPhone, Telex, TtyTddPhone
    }

    public enum FileAsMapping { None, SurnameCommaGivenName }

    public class PhysicalAddressEntry
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string CountryOrRegion { get; set; }
    }

    public class EmailAddress
    {
        public string Name { get; set; }
        public string Address { get; set; }
    }

    public class Contact
    {
        readonly ExchangeService service;

        public Contact(ExchangeService service)
        {
            this.service = service;
        }

        public string DisplayName { get; set; }
        public string GivenName { get; set; }
        public string MiddleName { get; set; }
        public string Surname { get; set; }
        public string Initials { get; set; }
        public string NickName { get; set; }
        public string CompanyName { get; set; }
        public string Department { get; set; }
        public string Manager { get; set; }
        public string OfficeLocation { get; set; }
        public string Profession { get; set; }
        public string JobTitle { get; set; }
        public string AssistantName { get; set; }
        public string BusinessHomePage { get; set; }
        public string SpouseName { get; set; }
        public string Body { get; set; }
        public FileAsMapping FileAsMapping { get; set; }
        public Dictionary<PhysicalAddressKey, PhysicalAddressEntry> PhysicalAddresses { get; } = new Dictionary<PhysicalAddressKey, PhysicalAddressEntry>();
        public Dictionary<EmailAddressKey, EmailAddress> EmailAddresses { get; } = new Dictionary<EmailAddressKey, EmailAddress>();
        public Dictionary<PhoneNumberKey, string> PhoneNumbers { get; } = new Dictionary<PhoneNumberKey, string>();

        /// <summary>
        /// This stub sends its own CreateItem XML with one Field per non-empty string property, per
        /// FileAsMapping other than None and per dictionary part, in place of the real SOAP
        /// request. It also ignores the reply's Id, whereas the real Contact.Save sets the new
        /// item's Id on the contact.
        /// </summary>
        public void Save(FolderId parentFolderId)
        {
            XElement contact = new XElement("Contact");
            foreach (PropertyInfo property in typeof(Contact).GetProperties())
                if (property.PropertyType == typeof(string))
                    AddField(contact, property.Name, (string)property.GetValue(this));
            if (FileAsMapping != FileAsMapping.None)
                AddField(contact, "FileAsMapping", FileAsMapping.ToString());
            foreach (KeyValuePair<EmailAddressKey, EmailAddress> email in EmailAddresses)
            {
                AddField(contact, email.Key + ".Name", email.Value.Name);
                AddField(contact, email.Key + ".Address", email.Value.Address);
            }
            foreach (KeyValuePair<PhysicalAddressKey, PhysicalAddressEntry> address in PhysicalAddresses)
            {
                AddField(contact, address.Key + ".Street", address.Value.Street);
                AddField(contact, address.Key + ".City", address.Value.City);
                AddField(contact, address.Key + ".State", address.Value.State);
                AddField(contact, address.Key + ".PostalCode", address.Value.PostalCode);
                AddField(contact, address.Key + ".CountryOrRegion", address.Value.CountryOrRegion);
            }
            foreach (KeyValuePair<PhoneNumberKey, string> phone in PhoneNumbers)
                AddField(contact, phone.Key.ToString(), phone.Value);
            service.Call(new XElement("CreateItem", new XAttribute("ParentId", parentFolderId.UniqueId), contact));
        }

        static void AddField(XElement contact, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                contact.Add(new XElement("Field", new XAttribute("Name", name), value));
        }
    }
}
