/*
 * Plain data holders for a user profile, with no logic. They cover a titled row tied to a
 * ProfileField, the full profile with nullable dates for unset values, phone references with a
 * separate country code, and a list of picture entries with their type.
 */
using System;
using System.Collections.Generic;

namespace Dorvedor
{
    public class ProfileItem
    {
        public ProfileField ProfileField;
        public string Title;
        public string Description;
    }

    public class ProfileCompleteInfo
    {
        public string Name;
        public string Surname;
        public string Email;
        public string Nationality;
        public DateTime? Birthdate;
        public string Bio;
        public string PhoneCode;
        public string Phone;
        public string Pic;
        public string OfficialID;
        public string Letter;
        public List<string> ProofOfIncome;
        public double Budget;
        public string Studies;
        public string University;
        public string Program;
        public List<ReferencesInfo> References;
        public DateTime? DesiredDateFrom;
        public DateTime? DesiredDateTo;
    }

    public class ReferencesInfo
    {
        public string PhoneCode;
        public string Phone;
        public string FullName;
        public string Relationship;
    }

    public class ProfileStep8
    {
        public List<ProfileStep8Pics> pics;
    }

    public class ProfileStep8Pics
    {
        public string pic;
        public string type;
    }
}
