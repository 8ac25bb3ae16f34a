namespace Dorvedor.Droid
{
    public interface IPictureHelper
    {
        /// <summary>
        /// Receives the pictures chosen from the album, one or more.
        /// </summary>
        void OnPictureChosenMultiple(System.Collections.Generic.List<ImagePickerCallback> images);
        /// <summary>
        /// Gives the chosen picture both as a base64 string and as the media file.
        /// </summary>
        void OnPictureChosen(string base64File, Plugin.Media.Abstractions.MediaFile file);
        void OnPictureFailed(string message);
    }
}
