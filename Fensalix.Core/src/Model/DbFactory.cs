/*
 * Creates a new database context on the class's connection string for each call, with object
 * tracking on unless the caller turns it off.
 */
using System.Data.Linq;

namespace Fensalix.Core.Model
{
    public static class DbFactory
    {
        public static FensalixDatabaseContext Get(bool objectTrackingEnabled = true)
        {
            return new FensalixDatabaseContext(FensalixDatabaseContext.ConnectionString)
            {
                ObjectTrackingEnabled = objectTrackingEnabled
            };
        }
    }
}
