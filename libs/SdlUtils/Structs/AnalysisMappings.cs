using System.Collections.Generic;

namespace SdlUtils.Structs
{
    /// <summary>The analysis mappings of the revenue centres, of every accounting package.</summary>
    public class AnalysisMappings
    {
        public List<AnalysisCategory> Categories = new List<AnalysisCategory>();
    }
}
