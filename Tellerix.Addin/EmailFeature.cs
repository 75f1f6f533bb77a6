namespace Tellerix.Addin
{
    /// <summary>
    /// The ways an email is added: to the CRM (Add Email), while sending, or to a case.
    /// </summary>
    public enum EmailFeature
    {
        AddEmailToSalesforce,
        SendAndAddEmailToSalesforce,
        AddEmailToCase
    }
}
