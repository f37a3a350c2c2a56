using System;
using Database.Lite.Entities;
using LiteDB;
using LiteDB.Async;

namespace Database.Lite
{
    public static class LiteDbContext
    {
        public static LiteDatabaseAsync Configure(string connectionString)
        {
            CheckFileAccess(connectionString);

            var liteDatabaseAsync = new LiteDatabaseAsync(connectionString);

            var mapper = BsonMapper.Global;

            // These settings change the shared global mapper, so they reach beyond this instance;
            // null-valued properties are left out of stored documents.
            mapper.MaxDepth = 2000;
            mapper.SerializeNullValues = false;

            RegisterEntity<VaultLiteDto>(mapper, record => record.ObjectId);
            RegisterEntity<MeasurementMetaLiteDto>(mapper, record => record.ObjectId);
            RegisterEntity<MeasurementComponentLiteDto>(mapper, record => record.ObjectId);

            return liteDatabaseAsync;
        }

        private static void RegisterEntity<TDto>(BsonMapper mapper, System.Linq.Expressions.Expression<Func<TDto, ObjectId>> idMember)
        {
            // With autoId true, LiteDB assigns an ObjectId on insert when the id is empty.
            mapper.Entity<TDto>()
                .Id(idMember, autoId: true);
        }

        private static void CheckFileAccess(string filename)
        {
            try
            {
                // A missing file is not an error here.
                if (!System.IO.File.Exists(filename))
                    return;

                using System.IO.FileStream fs = new(filename, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite);
                fs.Close();
            }
            catch (System.IO.IOException)
            {
                // An IOException from the read-write open becomes a VaultFileAccessException that
                // names the file.
                throw new Jalsavo.Vault.Database.Exceptions.VaultFileAccessException("Unable to open " + filename + ". It is probably open in another process.");
            }
        }
    }
}
