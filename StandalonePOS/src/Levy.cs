/*
 * Lists the active levies that apply to POS sales, mapped from the cached LevyInfo entries to a
 * small Levy class.
 */
using SdlUtils.Structs;
using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils;

namespace StandalonePOS
{
    public class Levy
    {
        public int LevyID { get; set; }
        public string Name { get; set; }
        public bool AccomOnly { get; set; }
    }

    public class Levies
    {
        public static List<Levy> LoadAll()
        {
            try
            {
                List<Levy> lList = new List<Levy>();

                // Returns an empty list when the terminal cache is empty. Accommodation-only
                // levies are filtered out, so AccomOnly is false on every returned item.
                if (SdlUtils.SdlCache.Terminals.Count > 0)
                {
                    lList = SdlUtils.SdlCache.Levies
                        .Where(L => L.mIsActive && !L.mAccomOnly)
                            .ToList()
                                .Select(L => mapToClass(L))
                                    .ToList();
                }

                return lList;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not Load POS Levies", ex);
            }
        }

        private static Levy mapToClass(LevyInfo pLevy)
        {
            return new Levy()
            {
                LevyID = pLevy.mLevyID,
                Name = pLevy.mName,
                AccomOnly = pLevy.mAccomOnly
            };
        }
    }
}
