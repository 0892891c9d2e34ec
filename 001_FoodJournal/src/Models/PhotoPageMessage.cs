/*
 * Message carrying a photo's filename, identifier and photo class, plus a flag marking it as a
 * delete request.
 */
using FoodJournal.Framework.Enums;

namespace FoodJournal.Models
{
    #region PhotoPageMessage

    public class PhotoPageMessage
    {
        public string Filename;
        public string Identifier;
        public PhotoClass PhotoClass;
        public bool IsDeleteRequest;

        /// <summary>
        /// Leaves IsDeleteRequest at its default false, so messages built here are never delete
        /// requests.
        /// </summary>
        public PhotoPageMessage(string Filename,
                                string Identifier,
                                PhotoClass PhotoClass)
        {
            this.Filename = Filename;
            this.Identifier = Identifier;
            this.PhotoClass = PhotoClass;
        }

        /// <summary>
        /// Same as the shorter constructor, but also sets the delete flag from the caller.
        /// </summary>
        public PhotoPageMessage(string Filename,
                                string Identifier,
                                PhotoClass PhotoClass,
                                bool IsDeleteRequest)
        {
            this.Filename = Filename;
            this.Identifier = Identifier;
            this.PhotoClass = PhotoClass;
            this.IsDeleteRequest = IsDeleteRequest;
        }
    }

    #endregion
}
