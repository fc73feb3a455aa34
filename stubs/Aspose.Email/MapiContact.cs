// Stand-in for Aspose.Email's MAPI contact (Aspose.Email needs a paid licence and is not served here).
// Only the members IncrediMailContactConverter calls. Save writes a vCard 3.0 by hand, or an Outlook .msg
// contact through the served package MsgKit.
using System.IO;
using System.Linq;
using System.Text;

namespace Aspose.Email.Mapi
{
    public enum ContactSaveFormat { VCard, MsgUnicode }

    public class MapiContactNamePropertySet
    {
        public string GivenName { get; set; }
        public string MiddleName { get; set; }
        public string Surname { get; set; }
        public string DisplayName { get; set; }
        public string FileUnder { get; set; }
        public string Initials { get; set; }
        public string Nickname { get; set; }
    }

    public class MapiContactElectronicAddress
    {
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
        public string FaxNumber { get; set; }
    }

    public class MapiContactElectronicAddressPropertySet
    {
        public MapiContactElectronicAddress Email1 { get; } = new MapiContactElectronicAddress();
        public MapiContactElectronicAddress Email2 { get; } = new MapiContactElectronicAddress();
        public MapiContactElectronicAddress Email3 { get; } = new MapiContactElectronicAddress();
        public MapiContactElectronicAddress DefaultEmailAddress { get; } = new MapiContactElectronicAddress();
        public MapiContactElectronicAddress HomeFax { get; } = new MapiContactElectronicAddress();
        public MapiContactElectronicAddress BusinessFax { get; } = new MapiContactElectronicAddress();
    }

    public class MapiContactPhysicalAddress
    {
        public string Address { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string StateOrProvince { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
    }

    public class MapiContactPhysicalAddressPropertySet
    {
        public MapiContactPhysicalAddress HomeAddress { get; } = new MapiContactPhysicalAddress();
        public MapiContactPhysicalAddress WorkAddress { get; } = new MapiContactPhysicalAddress();
        public MapiContactPhysicalAddress OtherAddress { get; } = new MapiContactPhysicalAddress();
    }

    public class MapiContactTelephonePropertySet
    {
        public string AssistantTelephoneNumber { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string CallbackTelephoneNumber { get; set; }
        public string CarTelephoneNumber { get; set; }
        public string CompanyMainTelephoneNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string Home2TelephoneNumber { get; set; }
        public string IsdnNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
        public string PagerTelephoneNumber { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string RadioTelephoneNumber { get; set; }
        public string TelexNumber { get; set; }
        public string TtyTddPhoneNumber { get; set; }
    }

    public class MapiContactPersonalInfoPropertySet
    {
        public string PersonalHomePage { get; set; }
        public string BusinessHomePage { get; set; }
        public string SpouseName { get; set; }
    }

    public class MapiContactProfessionalPropertySet
    {
        public string CompanyName { get; set; }
        public string DepartmentName { get; set; }
        public string ManagerName { get; set; }
        public string OfficeLocation { get; set; }
        public string Profession { get; set; }
        public string Title { get; set; }
        public string Assistant { get; set; }
    }

    public class MapiContact
    {
        public MapiContactNamePropertySet NameInfo { get; } = new MapiContactNamePropertySet();
        public MapiContactElectronicAddressPropertySet ElectronicAddresses { get; } = new MapiContactElectronicAddressPropertySet();
        public MapiContactPhysicalAddressPropertySet PhysicalAddresses { get; } = new MapiContactPhysicalAddressPropertySet();
        public MapiContactTelephonePropertySet Telephones { get; } = new MapiContactTelephonePropertySet();
        public MapiContactPersonalInfoPropertySet PersonalInfo { get; } = new MapiContactPersonalInfoPropertySet();
        public MapiContactProfessionalPropertySet ProfessionalInfo { get; } = new MapiContactProfessionalPropertySet();
        public string Body { get; set; }
        public string MessageClass { get { return "IPM.Contact"; } }

        /// <summary>
        /// In neither format does this stub's Save write ProfessionalInfo, Nickname, Initials,
        /// SpouseName, OtherAddress, CountryCode or DefaultEmailAddress; the vCard also drops
        /// FileUnder and, in MSG, the Other, Assistant and CompanyMain numbers are filled by
        /// TelephoneNumber alone. Aspose.Email's MapiContact keeps such set properties in the
        /// contact it saves.
        /// </summary>
        public void Save(string path, ContactSaveFormat format)
        {
            if (format == ContactSaveFormat.VCard)
            {
                File.WriteAllText(path, ToVCard());
                return;
            }
            MapiContactPhysicalAddress home = PhysicalAddresses.HomeAddress;
            MapiContactPhysicalAddress work = PhysicalAddresses.WorkAddress;
            MapiContactTelephonePropertySet phones = Telephones;
            using (MsgKit.Contact msg = new MsgKit.Contact(new MsgKit.Sender("", ""), FullName()))
            {
                msg.Home = new MsgKit.ContactHome { Address = home.Address, Street = home.Street, City = home.City, State = home.StateOrProvince, PostalCode = home.PostalCode, Country = home.Country, TelephoneNumber = phones.HomeTelephoneNumber, TelephoneNumber2 = phones.Home2TelephoneNumber, FaxNumber = ElectronicAddresses.HomeFax.FaxNumber };
                // MsgKit writes no business Address, so the one-line work address goes in as its street.
                msg.Business = new MsgKit.ContactBusiness { Street = work.Street ?? work.Address, City = work.City, State = work.StateOrProvince, PostalCode = work.PostalCode, Country = work.Country, TelephoneNumber = phones.BusinessTelephoneNumber, FaxNumber = ElectronicAddresses.BusinessFax.FaxNumber, HomePage = PersonalInfo.BusinessHomePage };
                msg.Other = new MsgKit.ContactOther { TelephoneNumber = phones.OtherTelephoneNumber };
                msg.Assistant = new MsgKit.ContactAssistant { TelephoneNumber = phones.AssistantTelephoneNumber };
                msg.CompanyMain = new MsgKit.ContactCompanyMain { TelephoneNumber = phones.CompanyMainTelephoneNumber };
                msg.GivenName = NameInfo.GivenName;
                msg.MiddleName = NameInfo.MiddleName;
                msg.SurName = NameInfo.Surname;
                // FileUnder is taken from the display or joined name here, so a value set in
                // NameInfo.FileUnder is ignored by this stub.
                msg.FileUnder = FullName();
                msg.AddProperty(MsgKit.PropertyTags.PR_DISPLAY_NAME_W, FullName());
                msg.Email1 = MsgAddress(ElectronicAddresses.Email1);
                msg.Email2 = MsgAddress(ElectronicAddresses.Email2);
                msg.Email3 = MsgAddress(ElectronicAddresses.Email3);
                msg.MobileTelephoneNumber = phones.MobileTelephoneNumber;
                msg.OfficeTelephoneNumber = phones.Business2TelephoneNumber;
                msg.CallBackTelePhoneNumber = phones.CallbackTelephoneNumber;
                msg.CarTelePhoneNumber = phones.CarTelephoneNumber;
                msg.ISDNNumber = phones.IsdnNumber;
                msg.PagerTelephoneNumber = phones.PagerTelephoneNumber;
                msg.PrimaryTelephoneNumber = phones.PrimaryTelephoneNumber;
                msg.RadioTelephoneNumber = phones.RadioTelephoneNumber;
                msg.TelexNumber = phones.TelexNumber;
                msg.TTYTDDPhoneNumber = phones.TtyTddPhoneNumber;
                msg.PersonalHomePage = PersonalInfo.PersonalHomePage;
                msg.BodyText = Body;
                msg.Save(path);
            }
        }

        static MsgKit.Address MsgAddress(MapiContactElectronicAddress email)
        {
            return string.IsNullOrEmpty(email.EmailAddress) ? null : new MsgKit.Address(email.EmailAddress, email.DisplayName ?? email.EmailAddress);
        }

        string FullName()
        {
            if (!string.IsNullOrEmpty(NameInfo.DisplayName))
                return NameInfo.DisplayName;
            return string.Join(" ", new[] { NameInfo.GivenName, NameInfo.MiddleName, NameInfo.Surname }.Where(part => !string.IsNullOrEmpty(part)));
        }

        internal string ToVCard()
        {
            MapiContactTelephonePropertySet phones = Telephones;
            StringBuilder card = new StringBuilder("BEGIN:VCARD\r\nVERSION:3.0\r\n");
            card.Append("FN:" + Escape(FullName()) + "\r\n");
            card.Append("N:" + string.Join(";", new[] { NameInfo.Surname, NameInfo.GivenName, NameInfo.MiddleName, "", "" }.Select(Escape)) + "\r\n");
            foreach (MapiContactElectronicAddress email in new[] { ElectronicAddresses.Email1, ElectronicAddresses.Email2, ElectronicAddresses.Email3 })
                AddField(card, "EMAIL;TYPE=INTERNET", email.EmailAddress);
            string[,] typedPhones =
            {
                { "HOME,VOICE", phones.HomeTelephoneNumber }, { "HOME,VOICE", phones.Home2TelephoneNumber },
                { "CELL,VOICE", phones.MobileTelephoneNumber }, { "WORK,VOICE", phones.BusinessTelephoneNumber },
                { "WORK,VOICE", phones.Business2TelephoneNumber }, { "WORK,VOICE", phones.CompanyMainTelephoneNumber },
                { "WORK,VOICE", phones.AssistantTelephoneNumber }, { "HOME,FAX", ElectronicAddresses.HomeFax.FaxNumber },
                { "WORK,FAX", ElectronicAddresses.BusinessFax.FaxNumber }, { "PAGER", phones.PagerTelephoneNumber },
                { "CAR", phones.CarTelephoneNumber }, { "ISDN", phones.IsdnNumber }, { "PREF,VOICE", phones.PrimaryTelephoneNumber },
                { "VOICE", phones.OtherTelephoneNumber }, { "VOICE", phones.CallbackTelephoneNumber }, { "VOICE", phones.RadioTelephoneNumber },
                { "VOICE", phones.TelexNumber }, { "VOICE", phones.TtyTddPhoneNumber }
            };
            for (int i = 0; i < typedPhones.GetLength(0); i++)
                AddField(card, "TEL;TYPE=" + typedPhones[i, 0], typedPhones[i, 1]);
            AddAddress(card, "HOME", PhysicalAddresses.HomeAddress);
            AddAddress(card, "WORK", PhysicalAddresses.WorkAddress);
            AddField(card, "URL", PersonalInfo.PersonalHomePage);
            AddField(card, "URL;TYPE=WORK", PersonalInfo.BusinessHomePage);
            AddField(card, "NOTE", Body);
            return card.Append("END:VCARD\r\n").ToString();
        }

        static void AddAddress(StringBuilder card, string type, MapiContactPhysicalAddress address)
        {
            string[] adr = { "", "", address.Street ?? address.Address, address.City, address.StateOrProvince, address.PostalCode, address.Country };
            if (adr.Any(part => !string.IsNullOrEmpty(part)))
                card.Append("ADR;TYPE=" + type + ":" + string.Join(";", adr.Select(Escape)) + "\r\n");
        }

        static void AddField(StringBuilder card, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                card.Append(name + ":" + Escape(value) + "\r\n");
        }

        static string Escape(string value)
        {
            return (value ?? "").Replace("\\", "\\\\").Replace(",", "\\,").Replace(";", "\\;").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }
    }
}
