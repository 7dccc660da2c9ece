namespace EverDoc.Model
{
    /// <summary>
    /// Link row of table DataSourceTags: a tag that every document imported into the data source
    /// gets on its first scan.
    /// </summary>
    public class DataSourceTags
    {
        public string Guid { get; set; }
        public string DataSourceID { get; set; }
        public string TagID { get; set; }
    }
}
