/*
 * Buy request entity, read through DBEntities.BuyRs, pairing a user id with car_id.
 */
namespace AutoVille.Models
{
    public partial class BuyR
    {
        public int req_id { get; set; }
        public string usr_id { get; set; }
        public int car_id { get; set; }
        public string req_status { get; set; }
    }
}
