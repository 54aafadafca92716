/*
 * User profile entity, read through DBEntities.Users, holding email, name, residence and contact.
 */
namespace AutoVille.Models
{
    public partial class User
    {
        public string email { get; set; }
        public string name { get; set; }
        public string residence { get; set; }
        public string contact { get; set; }
    }
}
