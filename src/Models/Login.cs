/*
 * Login entity, read through DBEntities.Logins, with user name, password and account type.
 */
namespace AutoVille.Models
{
    public partial class Login
    {
        public string uname { get; set; }
        public string passwd { get; set; }
        public string type { get; set; }
    }
}
