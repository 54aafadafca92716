/*
 * Bundles a car list and a bike list to pass as one object.
 */
using System.Collections.Generic;
namespace AutoVille.Models
{
    public class CarBike
    {
        public List<Car> cList { set; get; }
        public List<Bike> bList { set; get; }
    }
}
