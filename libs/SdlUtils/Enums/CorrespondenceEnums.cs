namespace SdlUtils.Enums
{
    /// <summary>How correspondence about a reservation went out (SdReservationCorrespondence.Method).</summary>
    public enum CorrespondenceMethod
    {
        Email = 1,
        Print = 2,
        SMS = 3
    }

    /// <summary>What happened to a document e-mailed to a guest (the date columns of SdEmailedHTMLDocs).</summary>
    public enum UpdateDocsFieldsEnums
    {
        Emailed = 1,
        Opened = 2,
        Accepted = 3
    }

    /// <summary>How automated correspondence goes out.</summary>
    public enum AutomatedCorrespondenceType
    {
        Email = 1,
        SMS = 2
    }
}
