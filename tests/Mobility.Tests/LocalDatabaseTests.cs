/*
 * Saves drafts through LocalDatabaseRepositoryBase into a real SQLite file and checks that a batch
 * containing a duplicate key fails as a whole. The constructor installs the headless platform and
 * registers FileSqLite, so every connection the repository asks for opens the same temp file.
 */
namespace Mobility.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using Common.Core.Helpers;
    using Common.Core.Interfaces;
    using SQLite;
    using Xamarin.Forms;
    using Xunit;

    [Collection("phone")]
    public class LocalDatabaseTests
    {
        public class Draft
        {
            [PrimaryKey]
            public int Id { get; set; }
            public string Json { get; set; }
        }

        class FileSqLite : ISqLite
        {
            /// <summary>
            /// A single file per run, named with a fresh Guid and shared by every connection
            /// opened.
            /// </summary>
            public static readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"c21-{Guid.NewGuid():N}.db3");
            public SQLiteConnection Connection => new SQLiteConnection(Path, storeDateTimeAsTicks: true);
        }

        public LocalDatabaseTests()
        {
            global::Device.HeadlessPlatform.Install();
            DependencyService.Register<ISqLite, FileSqLite>();
        }

        [Fact]
        public void C21_LocalDatabase_SavingADuplicateKeyFailsTheWholeBatch()
        {
            var repository = new LocalDatabaseRepositoryBase<Draft, int>();
            repository.DeleteAllRecords();
            repository.Save(new[] { new Draft { Id = 7 } });

            // The batch of 8 and a duplicate 7 throws, and afterwards only 7 remains, so 8 was not
            // kept either.
            Assert.ThrowsAny<SQLiteException>(() => repository.Save(new[] { new Draft { Id = 8 }, new Draft { Id = 7 } }));
            Assert.Equal(new[] { 7 }, repository.Retrieve().Select(d => d.Id));
        }
    }
}
