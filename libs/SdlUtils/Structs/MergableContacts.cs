using System;

namespace SdlUtils.Structs
{
    /// <summary>A contact as the merge and delete lists show it: name, e-mail, cell number, when made, whether active and its reservations as guest.</summary>
    public struct MergableContacts
    {
        public int ContactID;
        public string Firstname;
        public string Lastname;
        public string EmailAddress;
        public string TelNumberCell;
        public DateTime DateCreated;
        public bool IsActive;
        public int Reservations;
    }
}
