/*
 * Holds one vehicle listing as a plain data object: the key and asking price are integers, and
 * every other detail, year and mileage included, is kept as a string. Because the class is
 * partial, other declarations can add members to it.
 */
namespace AutoVille.Models
{
    public partial class Car
    {
        public int car_id { get; set; }
        public string make { get; set; }
        public string model { get; set; }
        public string year { get; set; }
        public string color { get; set; }
        public string horesepower { get; set; }
        public string transmission { get; set; }
        public string milage { get; set; }
        public int ask_price { get; set; }
        public string addl_comm { get; set; }
        public string usr_id { get; set; }
        public string status { get; set; }
        public string reg_city { get; set; }
        public string img_path { get; set; }
    }
}
