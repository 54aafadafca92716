/*
 * Entity Framework context with one DbSet per entity; its connection string is read from
 * configuration under the name DBEntities.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace AutoVille.Models
{
    public partial class DBEntities : DbContext
    {
        public DBEntities()
            : base("name=DBEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Runs only when no database-first mapping is supplied, which blocks Entity Framework
            // from inferring a model from the classes.
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<Bike> Bikes { get; set; }
        public virtual DbSet<BuyR> BuyRs { get; set; }
        public virtual DbSet<Car> Cars { get; set; }
        public virtual DbSet<Login> Logins { get; set; }
        public virtual DbSet<User> Users { get; set; }
    }
}
