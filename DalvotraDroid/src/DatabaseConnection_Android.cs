/*
 * Opens a SQLite connection to a database file in the app's personal folder, and each call returns
 * a new connection. The second argument true stores DateTime values as ticks.
 */
using SQLite;
using System;
using System.IO;
using Xamarin.Forms;
using Dalvotra;
using Dalvotra.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(Dalvotra.Droid.DatabaseConnection_Android))]
namespace Dalvotra.Droid
{
    public class DatabaseConnection_Android : IDatabaseConnection
    {
        public SQLiteConnection DbConnection()
        {
            var database_name = "DalvotraProductsDb.db3";
            string folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string path = Path.Combine(folderPath, database_name);
            return new SQLiteConnection(path, true);
        }
    }
}
