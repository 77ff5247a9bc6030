/*
 * Opens the app's SQLite database file in the Personal folder, building a new connection on each
 * read of Connection and yielding null when opening throws.
 */
using System;
using Common.Core;
using SQLite;
using System.IO;
using Common.Core.Helpers;

namespace Common.CoreDroid.Helpers
{
    public class SqLite : ISqLite
    {
        #region ISqLite Implementation

        public SQLiteConnection Connection
        {
            get
            {
                // For a storage name of "app" this gives "app.db3".
                string databaseName = $"{ApplicationBase.Current.DatabaseStorage}.db3";
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string noBackupFilesDirPath = Path.Combine(folderPath, databaseName);
                try
                {
                    // DateTime values are stored as tick counts.
                    return new SQLiteConnection(noBackupFilesDirPath, storeDateTimeAsTicks: true);
                }
                catch (Exception)
                {
                    // ignored
                }
                // Callers must handle null here.
                return null;
            }
        }
        #endregion
    }
}
