using System;

namespace SdlUtils.Enums
{
    /// <summary>The reservation statuses a user's rights let them set (a set of bits).</summary>
    [Flags]
    public enum StatusChangeAllowed
    {
        None = 0,
        Provisional = 1,
        Confirmed = 2,
        CheckIn = 4,
        CheckOut = 8,
        Cancel = 16,
        All = Provisional | Confirmed | CheckIn | CheckOut | Cancel
    }
}
