namespace BH.Signup.Core.Domain
{
    /// <summary>
    /// The SQLite database of the url mappings, form templates and runtime errors.
    /// </summary>
    public class DataConnectionSettings
    {
        public string ConnectionString { get; set; }
    }
}
