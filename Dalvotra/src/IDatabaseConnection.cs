/*
 * Contract that supplies an SQLiteConnection object to callers.
 */
using SQLite;

namespace Dalvotra {
    public interface IDatabaseConnection {
        SQLiteConnection DbConnection();
    }
}
