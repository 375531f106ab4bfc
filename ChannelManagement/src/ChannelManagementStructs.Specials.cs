namespace ChannelManagement
{
    public partial class ChannelManagementStructs
    {
        #region Online Setup

        /// <summary>A special (promotion template) that the hub offers the own website.</summary>
        public struct SemperSpecial
        {
            /// <summary>
            /// Plain public fields, so a default instance has SpecialID 0 and Description null.
            /// </summary>
            public int SpecialID;
            public string Description;
        }

        #endregion
    }
}
