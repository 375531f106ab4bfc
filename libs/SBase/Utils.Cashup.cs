using System;

namespace SBase
{
    public static partial class Utils
    {
        #region Amounts (cash-up reports)

        /// <summary>True where an amount is nil to the cent.</summary>
        public static bool IsZero(this decimal pAmount)
        {
            return Math.Round(pAmount, 2) == 0;
        }

        #endregion
    }
}
