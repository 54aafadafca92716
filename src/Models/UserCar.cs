/*
 * Bundles a car list and a user list to pass as one object.
 */
using System.Collections.Generic;
namespace AutoVille.Models
{
    public class UserCar
    {
        public List<Car> cList { set; get; }
        public List<User> uList { set; get; }
    }
}
