namespace AddInWebPanel
{
    /// <summary>
    /// What the page added the mail to; it picks the status message and its colour.
    /// </summary>
    public enum EmailFeature
    {
        AddEmailToSalesforce,
        AddEmailToCase
    }
}
