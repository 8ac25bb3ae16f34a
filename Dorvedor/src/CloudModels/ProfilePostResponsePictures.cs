/*
 * Two response shapes return an uploaded picture's id and url. One wraps a single picture, and the
 * Step8 variant wraps a list of pictures.
 */
using System.Collections.Generic;

using Common;

namespace Dorvedor.CloudModels {
  public class ProfilePostResponsePictures : BaseCloudModel {
    public ProfilePostResponsePicturesValue value;
    public class ProfilePostResponsePicturesValue {
      public PicProfile pic;
    }
    public class PicProfile {
      public string id;
      public string url;
    }
  }
  public class ProfilePostResponsePicturesStep8 : BaseCloudModel {
    /// <summary>
    /// These nested types match those in ProfilePostResponsePictures but are separate types, so
    /// values cannot be assigned between the two.
    /// </summary>
    public List<ProfilePostResponsePicturesValue> value;
    public class ProfilePostResponsePicturesValue {
      public PicProfile pic;
    }
    public class PicProfile {
      public string id;
      public string url;
    }
  }
}
