/*
 * Entity for one bike listing, exposed through DBEntities.Bikes; year, horsepower and mileage are
 * kept as text.
 */
namespace AutoVille.Models
{
    public partial class Bike
    {
        public int bike_id { get; set; }
        public string make { get; set; }
        public string model { get; set; }
        public string year { get; set; }
        public string color { get; set; }
        public string horsepower { get; set; }
        public string milage { get; set; }
        /// <summary>
        /// An int, so prices order by value: 900 comes before 1000, unlike text.
        /// </summary>
        public int ask_price { get; set; }
        public string addl_comm { get; set; }
        public string usr_id { get; set; }
        public string status { get; set; }
        public string reg_city { get; set; }
        public string img_path { get; set; }
    }
}
