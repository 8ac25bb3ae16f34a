/*
 * Lists profile fields in declared order, with underlying values from 0 to 16; None is last, at
 * 16.
 */
namespace Dorvedor {
  public enum ProfileField {
    Email,
    MobilePhone,
    Password,
    Birthdate,
    Studies,
    Program,
    University,
    Nationality,
    Budget,
    Bio,

    DesireDates,
    Picture,
    Letter,
    ID,
    References,
    ProofOfIncome,
    None
  }
}
