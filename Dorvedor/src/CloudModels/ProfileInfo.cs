/*
 * Holds a user profile as plain public fields with no logic of its own. Dates, the picture and
 * phone numbers are kept as strings, and the references and proof lists stay null unless they are
 * set.
 */
using System.Collections.Generic;

using Common;

namespace Dorvedor.CloudModels {
  public class ProfileInfo {
    public string name;
    public string surname;
    public string email;
    public string nationality;
    public string birthdate;
    public string bio;
    public string phone_ccode;
    public string phone;
    public string pic;
    public string officialid;
    public string letter;
    public List<string> proof;
    public double budget;
    public string studies;
    public string university;
    public string program;
    /// <summary>
    /// Each reference entry pairs a contact's full name and phone number with a free-form type
    /// string.
    /// </summary>
    public List<ProfileReferences> references;
    public string desired_date_from;
    public string desired_date_to;
    public string id;
  }
  public class ProfileReferences {
    public string phone_ccode;
    public string phone;
    public string type;
    public string full_name;
  }
}
