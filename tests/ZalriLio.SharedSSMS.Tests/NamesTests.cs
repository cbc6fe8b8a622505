/*
 * Checks ObjectName system-object detection, bracketed four-part printing, and value equality and
 * hashing, including the single-name constructor.
 */
using Xunit;
using ZalriLio.SharedSSMS.ObjectExplorer;

namespace ZalriLio.SharedSSMS.Tests
{
    public class NamesTests
    {
        [Fact]
        public void ObjectName_SystemTableIsSystemObject_AndPrintsAllFourParts()
        {
            // Server, database, schema and name come first, then 1 and the type; SystemTable is
            // what makes IsSystemObject true.
            var name = new ObjectName("srv", "db", "sys", "objects", 1, SysObjectType.SystemTable);

            Assert.True(name.IsSystemObject);
            Assert.Equal("[srv].[db].[sys].[objects]", name.ToString());
            Assert.Equal(name, new ObjectName("srv", "db", "sys", "objects", 1, SysObjectType.SystemTable));
        }

        [Fact]
        public void ObjectName_EqualsComparesEachPart_AndTakesNullsAndPartialNames()
        {
            // Swapping schema and name gives unequal names, so parts are compared by position;
            // Equals(null) returns false rather than throwing.
            Assert.NotEqual(new ObjectName("srv", "db", "a", "b", 1, SysObjectType.UserTable), new ObjectName("srv", "db", "b", "a", 1, SysObjectType.UserTable));
            Assert.False(new ObjectName("srv", "db", "a", "b", 1, SysObjectType.UserTable).Equals(null));
            Assert.Equal(new ObjectName("b"), new ObjectName("b"));
            Assert.Equal(new ObjectName("b").GetHashCode(), new ObjectName("b").GetHashCode());
        }
    }
}
