using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Reflection;

namespace Gartetix.GartetixX.Data
{
    /// <summary>
    /// The module's database context; its tables come from Schema.sql.
    /// </summary>
    [DbConfigurationType(typeof(EntitiesConfiguration))]
    public class Entities : DbContext
    {
        public Entities(DbConnection aConnection, bool aContextOwnsConnection)
            : base(aConnection, aContextOwnsConnection)
        {
        }

        public DbSet<Project> Projects { get; set; }
        public DbSet<Report> Reports { get; set; }
        public DbSet<ReportCollection> ReportCollections { get; set; }
        public DbSet<ReportItem> ReportItems { get; set; }
        public DbSet<BinaryDocument> BinaryDocuments { get; set; }
        public DbSet<SearchValue> SearchValues { get; set; }
        public DbSet<ReportCollectionDefaultMailTextblock> ReportCollectionDefaultMailTextblocks { get; set; }
        public DbSet<TextBlockTemplate> TextBlockTemplates { get; set; }
        public DbSet<ParticipantMailingItem> ParticipantMailingItems { get; set; }
        public DbSet<AgendaProjectData> AgendaProjectDatas { get; set; }
        public DbSet<Agenda> Agendas { get; set; }
        public DbSet<WorkLog> WorkLogs { get; set; }
        public DbSet<PrintDocument> PrintDocuments { get; set; }

        protected override void OnModelCreating(DbModelBuilder aModelBuilder)
        {
            // The two base classes only lend their members to the tables of the classes below them.
            aModelBuilder.Ignore<DocumentBase>();
            aModelBuilder.Ignore<MailAddress>();
            aModelBuilder.Entity<ReportCollection>().HasOptional(s => s.ReportCollectionSetting).WithRequired();
            aModelBuilder.Entity<SearchValue>().HasKey(s => new { s.Guid, s.IntValue });
        }
    }

    /// <summary>
    /// Registers the SQLite provider in code and leaves the schema to Schema.sql.
    /// </summary>
    public class EntitiesConfiguration : DbConfiguration
    {
        public EntitiesConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            // EF6 reads the static field Instance of the provider's (internal) services class.
            Type lServices = Type.GetType("System.Data.SQLite.EF6.SQLiteProviderServices, System.Data.SQLite.EF6", true);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)lServices.GetField("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null));
            SetDatabaseInitializer<Entities>(null);
        }
    }

    /// <summary>
    /// The database that the host names once, and the contexts opened on it.
    /// </summary>
    public static class CurrentState
    {
        /// <summary>
        /// The SQLite database file, made from Schema.sql.
        /// </summary>
        public static string DatabaseFile { get; set; }

        public static Entities GetDefaultEntities(bool aLazyLoadingEnabled)
        {
            // Guids are stored as text: with binary GUIDs query parameters never match a stored Guid.
            SQLiteConnectionStringBuilder lBuilder = new SQLiteConnectionStringBuilder { DataSource = DatabaseFile, BinaryGUID = false };
            Entities lContext = new Entities(new SQLiteConnection(lBuilder.ConnectionString), true);
            lContext.Configuration.LazyLoadingEnabled = aLazyLoadingEnabled;
            return lContext;
        }

        public static Entities GetDefaultEntities()
        {
            return GetDefaultEntities(true);
        }
    }
}
