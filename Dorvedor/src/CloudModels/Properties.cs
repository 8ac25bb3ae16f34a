/*
 * Describes property listings wrapped in a value object, where each property carries its landlord,
 * address, feature groups and photos. Three nested types use Newtonsoft JsonProperty names to map
 * extended-JSON keys such as $oid, $date and $numberLong onto plain fields. As a result, an id or
 * a date is read as a nested object rather than as a string.
 */
using System.Collections.Generic;

using Common;

namespace Dorvedor.CloudModels {
  public class Properties : BaseCloudModel {
    public PropertiesValue value;
    public class PropertiesValue {
      public List<Property> properties;
    }
    public class Property {
      public BaseId _id;
      public string type;
      public double size;
      public double price;
      public int qty_rooms;
      /// <summary>
      /// Bath count is a float, so fractional counts such as 1.5 can be stored, unlike the int room
      /// count.
      /// </summary>
      public float qty_baths;
      public string description;
      public LandLord landlord;
      public Address address;
      public PropertyFeatures features;
      public List<PropertyPhoto> photos;
    }
    public class LandLord {
      public string name;
      public string surname;
      public string pic;
      public string bio;
      public BirthdateBase birthdate;
    }
    public class Address {
      public string line1;
      public string line2;
      public string city;
      public string province;
      public string zip_code;
      public AddressLocationCoords location;
    }
    public class AddressLocationCoords {
      public string type;
      public List<double> coordinates;
    }
    public class PropertyFeatures {
      public List<BaseFeature> main;
      public List<BaseFeature> building_amenities;
      public List<BaseFeature> unit_amenities;
      public List<BaseFeature> kitchen;
      public List<BaseFeature> livingroom;
    }
    public class BaseFeature {
      public string name;
      /// <summary>
      /// Each feature keeps its availability, slot count and price together; fields that are never
      /// set stay false or 0.
      /// </summary>
      public bool available;
      public int slots;
      public double price;
    }
    public class PropertyPhoto {
      public string type;
      public string tip;
      public string ext;
      public string prefix;
      public string url;
    }
    public class BaseId {
      /// <summary>
      /// Maps the "$oid" key, which is not a legal C# identifier, onto the oid field.
      /// </summary>
      [Newtonsoft.Json.JsonProperty("$oid")]
      public string oid;
    }
    public class BirthdateBase {
      /// <summary>
      /// Reading a landlord's birthdate goes through birthdate.date.value, so a null at any level
      /// stops the read.
      /// </summary>
      [Newtonsoft.Json.JsonProperty("$date")]
      public BirthdateValue date;
      public class BirthdateValue {
        [Newtonsoft.Json.JsonProperty("$numberLong")]
        public long value;
      }
    }
  }
}
