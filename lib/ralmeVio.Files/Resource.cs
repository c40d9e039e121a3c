using System.Configuration;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using ralmeVio.DataCore;

namespace ralmeVio.Files.Data
{
    /// <summary>The file store database; its connection string is the appSetting syriVo_FilesConnectionString.</summary>
    [Database(Name = "syriVo_Files")]
    public class FilesDataContext : System.Data.Linq.DataContext
    {
        private static readonly MappingSource mappingSource = new AttributeMappingSource();

        public FilesDataContext()
            : base(ConfigurationManager.AppSettings["syriVo_FilesConnectionString"], mappingSource)
        {
        }

        public Table<Entities.Resource> Resources { get { return this.GetTable<Entities.Resource>(); } }
    }
}

namespace ralmeVio.Files.Data.Entities
{
    /// <summary>The stored bytes of an uploaded file, keyed by the id of the CMS resource that describes it.</summary>
    [Table(Name = "dbo.Resources")]
    public class Resource : IIdentifier<int>
    {
        [Column(DbType = "Int NOT NULL", IsPrimaryKey = true)]
        public int Id { get; set; }

        [Column(DbType = "Image", UpdateCheck = UpdateCheck.Never)]
        public Binary FileContent { get; set; }

        /// <summary>The stored file, or a new empty one with this id when none is stored yet.</summary>
        public static Resource GetById(int id)
        {
            return Factory<FilesDataContext>.GetEntity<Resource, int>(id) ?? new Resource { Id = id };
        }

        /// <summary>Stores the file: inserted when it is new, else its changes are written.</summary>
        public void Save()
        {
            var resources = new Factory<FilesDataContext>().FactoryContext.Resources;
            if (resources.GetOriginalEntityState(this) == null)
                resources.InsertOnSubmit(this);
            Factory<FilesDataContext>.SubmitChanges();
        }

        public static void Delete(int id)
        {
            Resource resource = Factory<FilesDataContext>.GetEntity<Resource, int>(id);
            if (resource == null) return;
            Factory<FilesDataContext>.Remove(resource);
            Factory<FilesDataContext>.SubmitChanges();
        }
    }
}
