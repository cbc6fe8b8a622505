using Xunit;
using ZalriLio.SharedSSMS.ObjectExplorer;

namespace ZalriLio.SharedSSMS.Tests
{
    public class NamesTests
    {
        [Fact]
        public void ObjectName_SystemTableIsSystemObject_AndPrintsAllFourParts()
        {
            var name = new ObjectName("srv", "db", "sys", "objects", 1, SysObjectType.SystemTable);

            Assert.True(name.IsSystemObject);
            Assert.Equal("[srv].[db].[sys].[objects]", name.ToString());
            Assert.Equal(name, new ObjectName("srv", "db", "sys", "objects", 1, SysObjectType.SystemTable));
        }
    }
}
