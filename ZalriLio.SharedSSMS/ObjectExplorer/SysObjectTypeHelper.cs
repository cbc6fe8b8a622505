/*
 * Converts between object type codes, the SysObjectType enum, broad categories, display names and
 * a show-text flag. Parse turns a code string into the enum. GetSqlTypeString, GeneralType,
 * FriendyNameForSqlType and ShouldDisplayTextForSqlType each map an enum value onward through a
 * single switch and share no state. The methods handle unlisted values differently: Parse falls
 * back to Unknown and GetSqlTypeString to null, while the other three throw
 * ArgumentOutOfRangeException. Adding an enum member therefore means updating every switch here.
 */
using System;

namespace ZalriLio.SharedSSMS.ObjectExplorer
{
    public static class SysObjectTypeHelper
    {
        /// <summary>
        /// Folds the detailed type into a broad category, e.g. FN, FS, IF, TF and FT all become
        /// Function. Any value not listed throws, so new SysObjectType members must be added here.
        /// </summary>
        public static GeneralSysObjectType GeneralType(SysObjectType type)
        {
            // Stacked case labels fall through to one return. For example, ClrTrigger shares the
            // Trigger label group and returns Trigger, so CLR and non-CLR kinds land in the same
            // category here, unlike in ShouldDisplayTextForSqlType.
            switch (type)
            {
                case SysObjectType.UserTable:
                case SysObjectType.SystemTable:
                // System and internal tables are folded in with user tables, so callers that need
                // to tell them apart must use the detailed type.
                case SysObjectType.InternalTable:
                    return GeneralSysObjectType.Table;

                case SysObjectType.View:
                    return GeneralSysObjectType.View;

                case SysObjectType.StoredProcedure:
                // Extended and CLR procedures count as Procedure, although
                // ShouldDisplayTextForSqlType returns false for both.
                case SysObjectType.ExtendedStoredProcedure:
                case SysObjectType.ClrStoredProcedure:
                    return GeneralSysObjectType.Procedure;

                case SysObjectType.DefaultConstraint:
                case SysObjectType.ForeignKeyConstraint:
                case SysObjectType.PrimaryKeyConstraint:
                case SysObjectType.UniqueConstraint:
                case SysObjectType.CheckConstraint:
                // Rule sits with the constraints here, yet ShouldDisplayTextForSqlType returns
                // true for Rule and false for every constraint.
                case SysObjectType.Rule:
                    return GeneralSysObjectType.Constraint;

                case SysObjectType.Trigger:
                case SysObjectType.ClrTrigger:
                    return GeneralSysObjectType.Trigger;

                case SysObjectType.ScalarFunction:
                case SysObjectType.ClrScalarFunction:
                case SysObjectType.InlineTableValueFunction:
                case SysObjectType.TableValuedFunction:
                case SysObjectType.ClrTableValuedFunction:
                // Aggregate, whose code is AF, is grouped with the functions.
                case SysObjectType.Aggregate:
                    return GeneralSysObjectType.Function;

                // Unknown and the leftover kinds are grouped as Other rather than throwing.
                case SysObjectType.Unknown:
                case SysObjectType.Synonym:
                case SysObjectType.ServiceQueue:
                case SysObjectType.PlanGuide:
                // TableType maps to Other, not Table, so a test for GeneralSysObjectType.Table
                // never matches it.
                case SysObjectType.TableType:
                    return GeneralSysObjectType.Other;

                default:
                    // Reached only by values outside the listed members, such as an integer cast
                    // to SysObjectType. No message or parameter name is supplied.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Maps a type code to the enum. The input is upper-cased and trimmed first, so " u" and "U
        /// " both give UserTable. A null input throws before the switch; any unmatched code gives
        /// Unknown rather than throwing.
        /// </summary>
        public static SysObjectType Parse(string sysObjectType)
        {
            // A lower-case 'pk' becomes 'PK' and returns PrimaryKeyConstraint. Only surrounding
            // whitespace is removed, so 'P K' matches nothing and gives Unknown.
            switch (sysObjectType.ToUpperInvariant().Trim())
            {
                case "AF":
                    return SysObjectType.Aggregate;
                // One-letter codes are matched without padding because Trim has already removed
                // the trailing space that GetSqlTypeString adds.
                case "C":
                    return SysObjectType.CheckConstraint;
                case "D":
                    return SysObjectType.DefaultConstraint;
                case "F":
                    return SysObjectType.ForeignKeyConstraint;
                case "FN":
                    return SysObjectType.ScalarFunction;
                case "FS":
                    return SysObjectType.ClrScalarFunction;
                // Note the letter order: FT is the CLR table-valued function and TF the plain one.
                // GetSqlTypeString must keep the same pairing.
                case "FT":
                    return SysObjectType.ClrTableValuedFunction;
                case "IF":
                    return SysObjectType.InlineTableValueFunction;
                case "IT":
                    return SysObjectType.InternalTable;
                case "P":
                    return SysObjectType.StoredProcedure;
                case "PC":
                    return SysObjectType.ClrStoredProcedure;
                case "PG":
                    return SysObjectType.PlanGuide;
                case "PK":
                    return SysObjectType.PrimaryKeyConstraint;
                case "R":
                    return SysObjectType.Rule;
                case "S":
                    return SysObjectType.SystemTable;
                case "SN":
                    return SysObjectType.Synonym;
                case "SQ":
                    return SysObjectType.ServiceQueue;
                // TA is the CLR trigger code, while TR below is the plain trigger.
                case "TA":
                    return SysObjectType.ClrTrigger;
                case "TF":
                    return SysObjectType.TableValuedFunction;
                case "TR":
                    return SysObjectType.Trigger;
                case "TT":
                    return SysObjectType.TableType;
                case "U":
                    return SysObjectType.UserTable;
                case "UQ":
                    return SysObjectType.UniqueConstraint;
                case "V":
                    return SysObjectType.View;
                case "X":
                    return SysObjectType.ExtendedStoredProcedure;
                default:
                    // An unmatched code is not an error: the caller gets Unknown, which
                    // GeneralType files under Other and ShouldDisplayTextForSqlType treats as
                    // false.
                    return SysObjectType.Unknown;
            }
        }

        /// <summary>
        /// Reverse of Parse. One-letter codes come back padded to two characters (UserTable gives
        /// "U "), matching the fixed two-character code width. Parse trims input, so both forms
        /// read back the same way. Unknown and any unlisted value give null.
        /// </summary>
        public static string GetSqlTypeString(SysObjectType type)
        {
            // Each case here mirrors a case in Parse, so for any listed type t,
            // Parse(GetSqlTypeString(t)) returns t. For example, View gives 'V ', which trims to
            // 'V' and parses back to View.
            switch (type)
            {
                case SysObjectType.Aggregate:
                    return "AF";
                case SysObjectType.CheckConstraint:
                    // The trailing space pads the one-letter code to two characters.
                    return "C ";
                case SysObjectType.ClrScalarFunction:
                    return "FS";
                case SysObjectType.ClrStoredProcedure:
                    return "PC";
                case SysObjectType.ClrTableValuedFunction:
                    return "FT";
                case SysObjectType.ClrTrigger:
                    return "TA";
                case SysObjectType.DefaultConstraint:
                    return "D ";
                case SysObjectType.ExtendedStoredProcedure:
                    return "X ";
                case SysObjectType.ForeignKeyConstraint:
                    return "F ";
                case SysObjectType.InlineTableValueFunction:
                    return "IF";
                case SysObjectType.InternalTable:
                    return "IT";
                case SysObjectType.PlanGuide:
                    return "PG";
                case SysObjectType.PrimaryKeyConstraint:
                    return "PK";
                case SysObjectType.Rule:
                    return "R ";
                case SysObjectType.ScalarFunction:
                    return "FN";
                case SysObjectType.ServiceQueue:
                    return "SQ";
                case SysObjectType.StoredProcedure:
                    return "P ";
                case SysObjectType.Synonym:
                    return "SN";
                case SysObjectType.SystemTable:
                    return "S ";
                case SysObjectType.TableType:
                    return "TT";
                case SysObjectType.TableValuedFunction:
                    return "TF";
                case SysObjectType.Trigger:
                    return "TR";
                case SysObjectType.UniqueConstraint:
                    return "UQ";
                case SysObjectType.UserTable:
                    return "U ";
                case SysObjectType.View:
                    return "V ";
                default:
                    // Unknown also lands here, so check the result for null before passing it to
                    // Parse, which calls ToUpperInvariant on its argument and would throw.
                    return null;
            }
        }

        /// <summary>
        /// Display name for each type. Unlike GetSqlTypeString, Unknown has a name here. Values
        /// outside the enum throw.
        /// </summary>
        public static string FriendyNameForSqlType(SysObjectType type)
        {
            // Each label is a fixed English string, not built from the enum name, so renaming a
            // member leaves its label unchanged until it is edited here.
            switch (type)
            {
                case SysObjectType.Aggregate:
                    return "Aggregate function";
                case SysObjectType.CheckConstraint:
                    return "Check constraint";
                case SysObjectType.ClrScalarFunction:
                    return "CLR scalar function";
                case SysObjectType.ClrStoredProcedure:
                    return "CLR stored procedure";
                case SysObjectType.ClrTableValuedFunction:
                    return "CLR table valued function";
                case SysObjectType.ClrTrigger:
                    return "CLR trigger";
                case SysObjectType.DefaultConstraint:
                    return "Default constraint";
                case SysObjectType.ExtendedStoredProcedure:
                    return "Extended stored procedure";
                case SysObjectType.ForeignKeyConstraint:
                    return "Foreign key constraint";
                case SysObjectType.InlineTableValueFunction:
                    return "Inline table value function";
                case SysObjectType.InternalTable:
                    return "Internal table";
                case SysObjectType.PlanGuide:
                    return "Plan guide";
                case SysObjectType.PrimaryKeyConstraint:
                    return "Primary key constraint";
                case SysObjectType.Rule:
                    return "Rule";
                case SysObjectType.ScalarFunction:
                    return "Scalar function";
                case SysObjectType.ServiceQueue:
                    return "Service queue";
                case SysObjectType.StoredProcedure:
                    return "Stored procedure";
                case SysObjectType.Synonym:
                    return "Synonym";
                case SysObjectType.SystemTable:
                    return "System table";
                case SysObjectType.TableType:
                    return "Table type";
                case SysObjectType.TableValuedFunction:
                    return "Table valued function";
                case SysObjectType.Trigger:
                    return "Trigger";
                case SysObjectType.UniqueConstraint:
                    return "Unique constraint";
                // Unknown is the only member named here that GetSqlTypeString maps to null.
                case SysObjectType.Unknown:
                    return "Unknown";
                case SysObjectType.UserTable:
                    return "User table";
                case SysObjectType.View:
                    return "View";
                default:
                    // Only values outside the enum's members get here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// True only for the listed types whose text is to be shown. Every enum member is listed in
        /// one branch or the other, so a new member throws until it is sorted into one of them.
        /// </summary>
        public static bool ShouldDisplayTextForSqlType(SysObjectType type)
        {
            // For example, ScalarFunction and InlineTableValueFunction return true while
            // ClrScalarFunction returns false. Every table and constraint, and Unknown, returns
            // false.
            switch (type)
            {
                // The CLR kinds in the false branch are kept apart from their non-CLR
                // counterparts, which return true.
                case SysObjectType.Rule:
                case SysObjectType.StoredProcedure:
                case SysObjectType.Trigger:
                case SysObjectType.View:
                case SysObjectType.ScalarFunction:
                case SysObjectType.InlineTableValueFunction:
                case SysObjectType.TableValuedFunction:
                    return true;
                // Unknown is listed explicitly, so a type that Parse could not read gives false
                // rather than throwing.
                case SysObjectType.Unknown:
                case SysObjectType.UserTable:
                case SysObjectType.SystemTable:
                case SysObjectType.InternalTable:
                case SysObjectType.ExtendedStoredProcedure:
                case SysObjectType.ClrStoredProcedure:
                case SysObjectType.CheckConstraint:
                case SysObjectType.DefaultConstraint:
                case SysObjectType.ForeignKeyConstraint:
                case SysObjectType.PrimaryKeyConstraint:
                case SysObjectType.ClrTrigger:
                case SysObjectType.ClrScalarFunction:
                case SysObjectType.ClrTableValuedFunction:
                case SysObjectType.Synonym:
                case SysObjectType.PlanGuide:
                case SysObjectType.ServiceQueue:
                case SysObjectType.UniqueConstraint:
                case SysObjectType.TableType:
                // Aggregate returns false even though GeneralType counts it as a Function.
                case SysObjectType.Aggregate:
                    return false;
                default:
                    // Unlike Parse, this method rejects an unlisted value rather than giving it a
                    // default.
                    throw new ArgumentOutOfRangeException();
            }

        }
    }
}
