namespace CalleVo.DataAccessLayer.JsonModel
{
    using System;

    /// <summary>
    /// A model of the data needed to create a user account.
    /// </summary>
    public class RegisterApiModel
    {
        public string UserName { set; get; }
        public string Password { set; get; }
        public string Email { set; get; }
        public string InvitationCode { set; get; }
        /// <summary>
        /// CountryId and Birthdate are value types. If unset, they serialize as 0 and
        /// DateTime.MinValue rather than being omitted.
        /// </summary>
        public int CountryId { get; set; }
        public bool EmailIsValidated { get; set; }
        public DateTime Birthdate { get; set; }
    }
}
