namespace SdlUtils.Enums
{
    /// <summary>The kinds of account (SdAccounts.AccountTypeID), as the account screens ask for them; the same values as EnumHandler.SdlAccountTypes and AccountTypes.</summary>
    public enum AccountTypeConsts
    {
        Company = (int)EnumHandler.SdlAccountTypes.COMPANY,
        Patron = (int)EnumHandler.SdlAccountTypes.PATRON_ACCOUNT,
        Supplier = (int)EnumHandler.SdlAccountTypes.SUPPLIER,
        Agent = (int)EnumHandler.SdlAccountTypes.AGENT,
        Employee = (int)EnumHandler.SdlAccountTypes.EMPLOYEE_ACCOUNT,
        Internal = (int)AccountTypes.Internal
    }
}
