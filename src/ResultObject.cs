namespace ServVulnCheck
{
    /// <summary>
    /// The component of the decorator chain: ConcreteResultObject ends it, and every
    /// ResultObjectDecor adds its tables to the DataSet of the one it wraps.
    /// </summary>
    internal interface ResultObject
    {
        System.Data.DataSet getResultDataSet();
        string getDescription();
    }
}
