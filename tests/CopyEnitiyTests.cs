/*
 * Pins down how the CopyEnitiy extensions map one type onto another. Properties match by name
 * regardless of case. Values are converted to the target type: int to long, int to enum, string to
 * DateTime and int to string. A property can also be excluded by name. The tests cover copying
 * into an existing object, arrays and entity collections, and UpdateData. UpdateData merges a
 * source collection into a destination by a key property and returns the destination items that no
 * source item matched.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.Objects.DataClasses;
using System.Linq;
using Xunit;

namespace ElteTor.Aliexpress.Common.Utility.Tests
{
    public enum Status { Off, On }

    public class SourceRow
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Level { get; set; }
        public DateTime Created { get; set; }
        public string Day { get; set; }
        public int Code { get; set; }
    }

    /// <summary>
    /// Every target property except Note differs from its source in case or in type, so each
    /// assertion below tests one match or conversion; Note has no source property at all.
    /// </summary>
    public class TargetRow
    {
        public long ID { get; set; }
        public string name { get; set; }
        public Status Level { get; set; }
        public DateTime? Created { get; set; }
        public DateTime Day { get; set; }
        public string Code { get; set; }
        public string Note { get; set; }
    }

    public class CopyEnitiyTests
    {
        private static SourceRow Row(int id, string name)
        {
            return new SourceRow { Id = id, Name = name, Level = 1, Created = new DateTime(2020, 1, 2), Day = "2021-03-04", Code = 7 };
        }

        [Fact]
        public void CopyMatchesNamesAndConvertsTypes()
        {
            TargetRow copy = Row(5, "five").Copy<SourceRow, TargetRow>();

            Assert.Equal(5L, copy.ID);
            Assert.Equal("five", copy.name);
            // Level 1 becomes Status.On, the member whose value is 1.
            Assert.Equal(Status.On, copy.Level);
            Assert.Equal(new DateTime(2020, 1, 2), copy.Created);
            Assert.Equal(new DateTime(2021, 3, 4), copy.Day);
            Assert.Equal("7", copy.Code);
        }

        [Fact]
        public void CopyIntoAnExistingObjectKeepsExcludedAndSkippedValues()
        {
            var existing = new TargetRow { ID = 1, name = "old", Level = Status.On, Created = new DateTime(2000, 1, 1), Day = new DateTime(2000, 1, 1), Note = "kept" };
            // Each value here is one the copy clears or skips. The null Name overwrites the old
            // name. Level 9 has no Status member. Created is MinValue. Day does not parse. ID is
            // excluded by name.
            var source = new SourceRow { Id = 2, Name = null, Level = 9, Created = DateTime.MinValue, Day = "not a date" };

            TargetRow result = source.Copy(existing, "ID");

            Assert.Same(existing, result);
            Assert.Equal(1L, existing.ID);
            Assert.Null(existing.name);
            Assert.Equal(Status.On, existing.Level);
            Assert.Equal(new DateTime(2000, 1, 1), existing.Created);
            Assert.Equal(new DateTime(2000, 1, 1), existing.Day);
            Assert.Equal("kept", existing.Note);

            // A date before 1754-01-01 is raised to that date instead of being copied as it is.
            Assert.Equal(new DateTime(1754, 1, 1), new SourceRow { Created = new DateTime(1600, 5, 1) }.Copy<SourceRow, TargetRow>().Created);
            Assert.Equal(0, CopyEnitiy.Copy<SourceRow, TargetRow>(null, source));
        }

        [Fact]
        public void CopyConvertsArraysAndCollections()
        {
            SourceRow[] rows = { Row(1, "a"), Row(2, "b") };

            // The excluded name leaves every copied name null, while the IDs still come across in
            // their order.
            TargetRow[] array = rows.Copy<SourceRow, TargetRow>("name");
            Assert.Equal(new long[] { 1, 2 }, array.Select(t => t.ID));
            Assert.All(array, t => Assert.Null(t.name));
            // A null array copies to null, not to an empty array.
            Assert.Null(((SourceRow[])null).Copy<SourceRow, TargetRow>());

            // A plain Collection comes back as an EntityCollection of the target type.
            EntityCollection<TargetRow> fromCollection = new Collection<SourceRow>(rows).Copy<SourceRow, TargetRow>();
            Assert.Equal(new[] { "a", "b" }, fromCollection.Select(t => t.name));

            var entities = new EntityCollection<SourceRow> { Row(3, "c") };
            EntityCollection<TargetRow> fromEntities = entities.Copy<SourceRow, TargetRow>();
            Assert.Equal("c", fromEntities.Single().name);
            // Excluding "code" matches the Code property regardless of case, so Code stays null.
            Assert.Null(entities.Copy<SourceRow, TargetRow>("code").Single().Code);
        }

        public class Entity
        {
            public int ID { get; set; }
            public string Name { get; set; }
            public string Note { get; set; }
        }

        [Fact]
        public void UpdateDataUpdatesMatchesAppendsNewOnesAndReturnsTheLeftovers()
        {
            // ID 1 is in both collections, ID 2 only in the source, and ID 3 only in the
            // destination.
            var source = new EntityCollection<Entity> { new Entity { ID = 1, Name = "one", Note = "new" }, new Entity { ID = 2, Name = "two" } };
            var stale = new Entity { ID = 3, Name = "three" };
            var destination = new EntityCollection<Entity> { new Entity { ID = 1, Name = "old", Note = "old" }, stale };

            // The key "id" matches ID regardless of case, and "Note" is left out of the update.
            Entity[] leftovers = source.UpdateData(destination, "id", "Note");

            // The unmatched destination item is returned but not removed, and the new source item
            // is appended after it.
            Assert.Equal(new[] { stale }, leftovers);
            Assert.Equal(new[] { "one", "three", "two" }, destination.Select(e => e.Name));
            // The matched item took the new Name but kept its old Note.
            Assert.Equal("old", destination.First().Note);

            destination.Remove(stale);
            // Once the stale item is gone, each call below gives null rather than an empty array:
            // with key ID, with a key that no property has, and with a null destination.
            Assert.Null(source.UpdateData(destination, "ID"));
            Assert.Null(source.UpdateData(destination, "Missing"));
            Assert.Null(source.UpdateData<Entity, Entity>(null, "ID"));
        }
    }
}
