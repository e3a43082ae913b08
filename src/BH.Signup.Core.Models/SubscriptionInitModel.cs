/*
 * Holds the values a signup link carries; the ids are nullable, so a missing value stays distinct
 * from zero.
 */
namespace BH.Signup.Core.Models
{
    /// <summary>
    /// The signup link's route and query values.
    /// </summary>
    public class SubscriptionInitModel
    {
        public string NatMap { get; set; }
        public string GroupMap { get; set; }
        public string UserType { get; set; }
        public string UserID { get; set; }
        public string Jwt { get; set; }
        public int? NatID { get; set; }
        public int? GroupID { get; set; }
        public int? FormTemplateID { get; set; }
    }
}
