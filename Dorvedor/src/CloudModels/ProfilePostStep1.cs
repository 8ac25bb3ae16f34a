/*
 * Holds a subset of ProfileInfo's fields, with the same names and types.
 */
using Common;

namespace Dorvedor.CloudModels {
  public class ProfilePostStep1 {
    public string birthdate;
    public string university;
    public string program;
    public string nationality;
    public double budget;
  }
}
