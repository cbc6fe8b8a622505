/*
 * Checks SysObjectTypeHelper across the whole SysObjectType enum: every type code round-trips
 * through GetSqlTypeString and Parse, GeneralType folds specific types into broad categories, and
 * values outside the enum are rejected.
 */
using System;
using System.Linq;
using Xunit;
using ZalriLio.SharedSSMS.ObjectExplorer;

namespace ZalriLio.SharedSSMS.Tests
{
    public class SysObjectTypeHelperTests
    {
        /// <summary>
        /// Enumerating every defined value means a newly added member is covered by the round trip
        /// automatically.
        /// </summary>
        private static readonly SysObjectType[] s_AllTypes = Enum.GetValues(typeof(SysObjectType)).Cast<SysObjectType>().ToArray();

        [Fact]
        public void Parse_ReadsBackEveryTypeCode_UnknownCodesGiveUnknown()
        {
            // Unknown is left out of the round trip; an unrecognised code such as ZZ must parse to
            // Unknown instead.
            foreach (var type in s_AllTypes.Where(t => t != SysObjectType.Unknown))
                Assert.Equal(type, SysObjectTypeHelper.Parse(SysObjectTypeHelper.GetSqlTypeString(type)));
            Assert.Equal(SysObjectType.Unknown, SysObjectTypeHelper.Parse("ZZ"));
        }

        /// <summary>
        /// Rule folds into Constraint and TableType into Other, so a category can't be read off the
        /// type's name alone.
        /// </summary>
        [Theory]
        [InlineData(SysObjectType.InlineTableValueFunction, GeneralSysObjectType.Function)]
        [InlineData(SysObjectType.Rule, GeneralSysObjectType.Constraint)]
        [InlineData(SysObjectType.TableType, GeneralSysObjectType.Other)]
        public void GeneralType_FoldsIntoCategories(SysObjectType type, GeneralSysObjectType expected)
        {
            Assert.Equal(expected, SysObjectTypeHelper.GeneralType(type));
        }

        [Fact]
        public void GeneralType_ValueOutsideTheEnumThrows()
        {
            // Minus one is cast to the enum without being a member, and GeneralType must throw
            // ArgumentOutOfRangeException rather than pick a category.
            Assert.Throws<ArgumentOutOfRangeException>(() => SysObjectTypeHelper.GeneralType((SysObjectType)(-1)));
        }
    }
}
