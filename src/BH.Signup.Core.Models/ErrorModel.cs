namespace BH.Signup.Core.Models
{
    public class ErrorModel
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public bool LogError { get; set; }

        /// <summary>
        /// Id of the RuntimeErrors row, 0 when nothing was logged.
        /// </summary>
        public int RTEID { get; set; }
    }
}
