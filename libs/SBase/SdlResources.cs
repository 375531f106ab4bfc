using System;
using System.Collections.Generic;

namespace SBase
{
    /// <summary>The user texts of the program, by key (the keys the libraries answer with, "str…").</summary>
    public static partial class SdlResources
    {
        static readonly Dictionary<string, string> mTexts = new Dictionary<string, string>()
        {
            { "strResult", "Result" },
            { "strResUpdateSucc", "Reservations updated successfully." },
            { "strNotRemVen", "Venue information was not removed from the internet." },
            { "strVenInfoRem", "Venue information removed from the internet." },
            { "strRestartServ", "Please restart the Lordalia service." },
            { "strReservation", "Reservation" },
            { "strResNotFound", "The reservation could not be found" },
            { "strReqCorrectAuthority", "You do not have the authority to do this" },
            { "strErrNoCheckOutBalOuts", "The reservation cannot be checked out with a balance outstanding" },
            { "strErrCheckInBeforeArrival", "The reservation cannot be checked in before its day of arrival" },
            { "strErrRoomOccupied", "The room is occupied by a guest checked in" },
            { "strErrStatusChange", "The reservation's status cannot be changed to this one" },
            { "strErrGroupInHouse", "Members of the group are still checked in" },
            { "strResMoved", "Reservation moved" }
        };

        /// <summary>The text of a key; the key itself where it is none.</summary>
        public static string getValue(string pKey)
        {
            string lText;
            return pKey != null && mTexts.TryGetValue(pKey, out lText) ? lText : pKey;
        }

        /// <summary>The text of a key, or the value itself where it is a text already ("" for none).</summary>
        public static string GetStringValue(string pValue)
        {
            return String.IsNullOrEmpty(pValue) ? "" : getValue(pValue);
        }
    }
}
