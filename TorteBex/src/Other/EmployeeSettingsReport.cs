/*
 * Builds a one-section report that lists every application security known to SdlCache and marks,
 * for one employee, whether each one is granted. GetEmployeeReport sets the title header and the
 * four columns. getReportDate then supplies one row per entry of SdlCache.AppSecurities, and
 * decides each Allow cell by looking the ID up in the caller's list of granted IDs. Both methods
 * share the one ReportBuilder created in the constructor.
 */
using System;
using System.Collections.Generic;
using SdlUtils;

namespace TorteBex.Other
{
    public class EmployeeSettingsReport
    {
        ReportBuilder mBuilder;

        public EmployeeSettingsReport()
        {
            mBuilder = new ReportBuilder();
        }

        /// <summary>
        /// pUserID is used only for the name in the header. pSecurities holds the granted security
        /// IDs and must not be null, because every row searches it. The report's start and end
        /// dates are both the current time.
        /// </summary>
        public Report GetEmployeeReport(int pUserID, List<int> pSecurities)
        {
            List<string> mHeaders = new List<string>();
            mHeaders.Add("Security settings for employee : " + SdlCache.UserDisplayName(pUserID));

            Report mReport = new Report("Employee Security", new List<string>(), mHeaders, DateTime.Now, DateTime.Now, false);

            Report.Section mSection = mBuilder.NewSection();
            // The four columns are added in the same order that getReportDate adds cells: Allow,
            // S-ID, Name, Description.
            mSection.Columns.Add(mBuilder.NewColumn("Allow", true, false, "", "", 0, 0, 0, 0, ReportBuilder.HorizontalAlignment.left));
            mSection.Columns.Add(mBuilder.NewColumn("S-ID", true, false, "", "", 0, 0, 0, 0, ReportBuilder.HorizontalAlignment.left));
            mSection.Columns.Add(mBuilder.NewColumn("Name", true, false, "", "", 0, 0, 0, 0, ReportBuilder.HorizontalAlignment.left));
            mSection.Columns.Add(mBuilder.NewColumn("Description", true, false, "", "", 0, 0, 0, 0, ReportBuilder.HorizontalAlignment.left));
            mSection.Rows.AddRange(getReportDate(pUserID, pSecurities));

            mReport.AddSection(mSection);

            return mReport;
        }

        private List<Report.Row> getReportDate(int pUserID, List<int> pSecurities)
        {
            List<Report.Row> mRows = new List<Report.Row>();

            string mAllow = "";

            foreach (SdlUtils.Structs.AppSecurityInfo Info in SdlCache.AppSecurities)
            {
                Report.Row mRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, false, false, "", "", 0, 30);

                // List.Find returns the matching value, or 0 when nothing matches, so a row reads
                // Yes only when pSecurities holds the ID and the ID is above zero; for example,
                // granted IDs {3, 7} give Yes for 3 and 7 and No for 5.
                if (pSecurities.Find(S => S == Info.mAppSecuretyID)> 0)
                {
                    mAllow = "Yes";
                }
                else
                {
                    mAllow = "No";
                }
                
                mRow.Cells.Add(mBuilder.NewCell(mAllow.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left, "General"));
                mRow.Cells.Add(mBuilder.NewCell(Info.mAppSecuretyID.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left, "General"));
                mRow.Cells.Add(mBuilder.NewCell(Info.mName.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left, "General"));
                mRow.Cells.Add(mBuilder.NewCell(Info.mDescription.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left, "General"));

                mRows.Add(mRow);
            }

            return mRows;
        }
    }
}
